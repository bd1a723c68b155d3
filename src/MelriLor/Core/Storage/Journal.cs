namespace MelriLor.Core.Storage;

using System;
using System.Collections.Generic;

/// <summary>
/// Replays stored commands through the handlers Command.SetupCommand registers by name.
/// </summary>
public class Journal
{
    public readonly Dictionary<string, Action<Command>> CommandHandlers = new Dictionary<string, Action<Command>>();

    public Journal()
    {
        Command.SetupCommand(this);
    }

    /// <summary>
    /// Applies one command, given as [name, key, arguments...]; an unknown name is logged and skipped.
    /// </summary>
    public void Apply(List<Value> entry)
    {
        var command = new Command(entry);
        Action<Command> handler;
        if (CommandHandlers.TryGetValue(command.Name, out handler))
        {
            handler(command);
        }
        else
        {
            Log.Warning("Journal: unknown command " + command.Name);
        }
    }
}
