/*
 * Stand-in for the CAD host's native engine library GCCORE.DLL, of which the plug-in calls two exports through
 * P/Invoke (Command/Helper/UnmanagedFunc.cs): gcedInvoke (calls a function the host knows, given as a result-buffer
 * list, and waits for it) and gcedPostCommand (posts a command string to the command line). The plug-in names them by
 * their C++ names (?gcedInvoke@@YAHPEBUresbuf@@PEAPEAU1@@Z, ?gcedPostCommand@@YA_NPEB_W@Z); an ELF linker reads '@' in
 * a symbol name as a symbol version, so this library exports them under their plain names and, under Mono,
 * EVNETO.dll.config maps gccore.dll to this library and each C++ name to its plain export (dllentry).
 * There is no engine here: both calls are handed on to the callbacks that the host stand-in (stubs/Valrolio.Quavirel,
 * ApplicationServices/NativeEngine.cs) registers at start through gccore_set_handlers; before that, gcedInvoke answers
 * RTERROR and gcedPostCommand false.
 */
#include <stdint.h>
#include <stddef.h>

#define RTERROR (-5001)

typedef int (*invoke_handler)(const void *request, void **answer);
typedef int (*post_handler)(const uint16_t *command);

static invoke_handler s_invoke;
static post_handler s_post;

/* The host stand-in's own entry: the managed callbacks that do the work (it keeps their delegates alive). */
void gccore_set_handlers(invoke_handler invoke, post_handler post)
{
    s_invoke = invoke;
    s_post = post;
}

/* int gcedInvoke(const resbuf *request, resbuf **answer): the answer list is left empty. */
int gcedInvoke(const void *request, void **answer)
{
    if (answer != NULL)
        *answer = NULL;
    return s_invoke != NULL ? s_invoke(request, answer) : RTERROR;
}

/* bool gcedPostCommand(const wchar_t *command): the string comes as UTF-16, as the caller marshals it. */
int gcedPostCommand(const uint16_t *command)
{
    return s_post != NULL && command != NULL ? (s_post(command) != 0) : 0;
}
