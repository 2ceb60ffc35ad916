using System.Collections.Generic;
using UIOverhaul.Tools;
using UIOverhaul.Utilities;
using UnityEngine;

namespace UIOverhaul.Commands
{
    /// <summary>
    /// Undo history of the scene edits, on Ctrl+Z.
    /// </summary>
    public class CommandManager : MonoBehaviour
    {
        private static CommandManager _instance;
        public static CommandManager Instance
        {
            get
            {
                // Created on first use, so no scene needs to hold one; a later duplicate destroys
                // itself in Awake.
                if (_instance == null)
                {
                    var go = new GameObject("[CommandManager]");
                    _instance = go.AddComponent<CommandManager>();
                }
                return _instance;
            }
        }

        private readonly Stack<ICommand> _undo = new Stack<ICommand>();

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        private void Update()
        {
            // Not while typing: the keys then belong to the text field.
            if (!InputUtil.IsPrimaryModifierHeld() || (ToolManager.Exists && ToolManager.Instance.UITextFieldHasFocus)) return;
            if (Input.GetKeyDown(KeyCode.Z)) Undo();
        }

        /// <summary>
        /// Pushed only after Execute returns, so a command that throws never reaches the undo
        /// stack.
        /// </summary>
        public void Execute(ICommand command)
        {
            if (command == null) return;
            command.Execute();
            _undo.Push(command);
        }

        public void Undo()
        {
            if (_undo.Count == 0) return;
            var command = _undo.Pop();
            // The command is dropped once undone; with no redo stack here it cannot be run again
            // from this class.
            command.Undo();
        }
    }
}
