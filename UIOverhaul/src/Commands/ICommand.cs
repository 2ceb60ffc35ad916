namespace UIOverhaul.Commands
{
    /// <summary>An undoable edit, run and kept by CommandManager.</summary>
    public interface ICommand
    {
        void Execute();
        void Undo();
    }
}
