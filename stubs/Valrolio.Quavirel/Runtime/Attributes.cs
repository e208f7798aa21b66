// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): command registration (CommandMethodAttribute, CommandFlags) and IExtensionApplication.
using System;

namespace Valrolio.Quavirel.Runtime
{
    /// <summary>
    /// How a command runs.
    /// </summary>
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 0x1,
        UsePickSet = 0x2,
        Redraw = 0x4,
        NoPaperSpace = 0x8,
        NoUndoMarker = 0x10,
        NoHistory = 0x20,
        NoBlockEditor = 0x40,
        Session = 0x80,
        Modeless = 0x100,
    }

    /// <summary>
    /// Marks a method as a command, typed by its global name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
            : this(null, globalName, CommandFlags.Modal)
        {
        }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
            : this(null, globalName, flags)
        {
        }

        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        /// <summary>The command group, or null.</summary>
        internal string GroupName { get; private set; }

        /// <summary>The name the user types.</summary>
        internal string GlobalName { get; private set; }

        internal CommandFlags Flags { get; private set; }
    }

    /// <summary>
    /// The entry point of a loaded plug-in: the host calls Initialize after loading and Terminate before quitting.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
