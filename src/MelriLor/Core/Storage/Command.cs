/*
 * Turns a journal entry's argument list into a named command aimed at one storage key, and pairs
 * each command code with a static handler that applies it to KeyValueStorage. SetupCommand fills a
 * Journal's CommandHandlers table with these code-to-handler pairs. Generic handlers act by key
 * alone, Single writes one value, and List and Dictionary either replace a whole collection or
 * edit one already stored under the key.
 */
namespace MelriLor.Core.Storage;

using System.Collections.Generic;

public class Command
{
    public class Generic
    {
        public static readonly string Remove = "REM";
        public static readonly string Clear = "CLR";
        /// <summary>
        /// Uses only the command's key; its arguments are ignored.
        /// </summary>
        public static void RemoveCommand(Command command)
        {
            KeyValueStorage.Remove(command.Key);
        }

        /// <summary>
        /// KeyValueStorage.Clear takes no key, so the command's key and arguments are both ignored.
        /// </summary>
        public static void ClearCommand(Command command)
        {
            KeyValueStorage.Clear();
        }
    }

    public class Single
    {
        public static readonly string Set = "SSET";

        /// <summary>
        /// Only Arguments[0] is stored, and any further arguments are ignored.
        /// </summary>
        public static void SetCommand(Command command)
        {
            KeyValueStorage.SetValue(command.Key, command.Arguments[0]);
        }
    }

    public class List
    {
        public static readonly string BulkSet = "LBLK";
        public static readonly string Insert = "LINS";
        public static readonly string Remove = "LREM";
        public static readonly string RemoveAt = "LRAT";
        public static readonly string Add = "LADD";
        public static readonly string Clear = "LCLR";

        /// <summary>
        /// Passes the whole argument list, in order, to SetList.
        /// </summary>
        public static void BulkSetCommand(Command command)
        {
            KeyValueStorage.SetList(command.Key, command.Arguments);
        }

        /// <summary>
        /// Arguments[0] is the index and Arguments[1] the item.
        /// </summary>
        public static void InsertCommand(Command command)
        {
            ListValue value = null;

            // The command applies only when the key lookup succeeds as a list; otherwise it is
            // silently dropped, and the same holds for every list and dictionary edit below.
            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Insert((int)command.Arguments[0], command.Arguments[1]);
            }
        }

        public static void RemoveCommand(Command command)
        {
            ListValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Remove(command.Arguments[0]);
            }
        }

        public static void RemoveAtCommand(Command command)
        {
            ListValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                // Arguments[0] is cast to an int position, unlike LREM, which passes the item
                // itself.
                value.RemoveAt((int)command.Arguments[0]);
            }
        }
        public static void AddCommand(Command command)
        {
            ListValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Add(command.Arguments[0]);
            }
        }

        public static void ClearCommand(Command command)
        {
            ListValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Clear();
            }
        }
    }

    public class Dictionary
    {
        public static readonly string BulkSet = "DBLK";
        public static readonly string Add = "DADD";
        public static readonly string Remove = "DREM";
        public static readonly string Clear = "DCLR";

        public static void BulkSetCommand(Command command)
        {
            List<KeyValuePair<string, Value>> keyValuePairs = new List<KeyValuePair<string, Value>>();

            // Arguments alternate between key and value, so [a, 1, b, 2] yields the pairs (a, 1)
            // and (b, 2); an odd count makes Arguments[i+1] throw ArgumentOutOfRangeException on
            // the last step.
            for (int i = 0; i < command.Arguments.Count; i += 2)
            {
                keyValuePairs.Add(new KeyValuePair<string, Value>((string)command.Arguments[i], command.Arguments[i+1]));
            }

            KeyValueStorage.SetDictionary(command.Key, keyValuePairs);
        }

        public static void AddCommand(Command command)
        {
            DictionaryValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                // Arguments[0] is cast to the entry key and Arguments[1] is written under it
                // through the indexer.
                value[(string)command.Arguments[0]] = command.Arguments[1];
            }
        }
        public static void RemoveCommand(Command command)
        {
            DictionaryValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Remove((string)command.Arguments[0]);
            }
        }
        public static void ClearCommand(Command command)
        {
            DictionaryValue value = null;

            if (KeyValueStorage.TryGetKeyValue(command.Key, out value))
            {
                value.Clear();
            }
        }
    }

    public string Name;
    public string Key;
    public List<Value> Arguments;

    /// <summary>
    /// The first two values are taken as name and key and removed from the caller's own list, which
    /// then becomes Arguments. For [SSET, k, v], Name is SSET, Key is k and Arguments is [v]. Fewer
    /// than two values throws.
    /// </summary>
    public Command(List<Value> arguments)
    {
        Name = (string)arguments[0];
        Key = (string)arguments[1];
        arguments.RemoveRange(0, 2);
        Arguments = arguments;
    }

    /// <summary>
    /// Each code gets one handler. Generic and list removal use the distinct codes REM and LREM,
    /// and clearing uses CLR, LCLR and DCLR, so no code shadows another.
    /// </summary>
    public static void SetupCommand(Journal journal)
    {
        journal.CommandHandlers[Command.Generic.Remove] = Generic.RemoveCommand;
        journal.CommandHandlers[Command.Generic.Clear] = Generic.ClearCommand;

        journal.CommandHandlers[Command.Single.Set] = Single.SetCommand;

        journal.CommandHandlers[Command.List.BulkSet] = List.BulkSetCommand;
        journal.CommandHandlers[Command.List.Add] = List.AddCommand;
        journal.CommandHandlers[Command.List.Clear] = List.ClearCommand;
        journal.CommandHandlers[Command.List.Insert] = List.InsertCommand;
        journal.CommandHandlers[Command.List.Remove] = List.RemoveCommand;
        journal.CommandHandlers[Command.List.RemoveAt] = List.RemoveAtCommand;

        journal.CommandHandlers[Command.Dictionary.Add] = Dictionary.AddCommand;
        journal.CommandHandlers[Command.Dictionary.BulkSet] = Dictionary.BulkSetCommand;
        journal.CommandHandlers[Command.Dictionary.Clear] = Dictionary.ClearCommand;
        journal.CommandHandlers[Command.Dictionary.Remove] = Dictionary.RemoveCommand;
    }
}
