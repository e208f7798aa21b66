/*
 * Empty test command class in the Raltara test namespace.
 */
namespace EVNETO.Test.Raltara
{
	class CmdTestAttributeOptions
	{
	}
}
