/*
 * Executes each command as it is added and pushes it on a stack; Undo pops the newest and reverses
 * it, so undos run newest first, and a null command is ignored.
 */
using System.Collections.Generic;

namespace LandaDex.Commands
{
    public interface ICommand
    {
        void Execute();
        void Undo();
    }

    /// <summary>Runs the test scene's commands and keeps them for undo.</summary>
    public class NewCommandManager : SingletonMonoBehaviour<NewCommandManager>
    {
        private readonly Stack<ICommand> _undo = new Stack<ICommand>();

        public void AddCommand(ICommand command)
        {
            if (command == null) return;
            command.Execute();
            _undo.Push(command);
        }

        public void Undo()
        {
            if (_undo.Count > 0) _undo.Pop().Undo();
        }
    }
}
