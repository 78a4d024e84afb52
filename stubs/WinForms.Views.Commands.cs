// Stand-in for the CareSuite WinForms command framework (Nokia.CareSuite.WinForms.Views and
// Nokia.CareSuite.Framework.Commands): named commands with handlers, the triggers that bind menu
// items, buttons and links to them, the global command repository and the command binder.
namespace Nokia.CareSuite.Framework.Commands
{
    /// <summary>
    /// What a trigger runs: a command that can say whether it may run now.
    /// </summary>
    public interface ICommand
    {
        string CommandId { get; }

        bool CanExecute();

        void Execute();
    }
}

namespace Nokia.CareSuite.WinForms.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;
    using Nokia.CareSuite.Framework.Commands;

    /// <summary>
    /// The execute and can-execute callbacks of a command.
    /// </summary>
    public class CommandHandler
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public CommandHandler(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        internal bool CanExecute()
        {
            return this.canExecute == null || this.canExecute();
        }

        internal void Execute()
        {
            this.execute();
        }
    }

    /// <summary>
    /// A named command. Its triggers run it. A trigger is enabled when it is added if the command
    /// can run; afterwards UpdateCommand changes the triggers only when that changes, so an owner
    /// may enable or disable a trigger in between.
    /// </summary>
    public class Command : ICommand
    {
        private readonly List<CommandHandler> handlers = new List<CommandHandler>();
        private readonly bool controlsTriggerEnabledState;
        private bool canExecute;

        public Command(string commandId)
            : this(commandId, true)
        {
        }

        /// <param name="controlsTriggerEnabledState">False leaves the Enabled state of the triggers to their owner.</param>
        public Command(string commandId, bool controlsTriggerEnabledState)
        {
            this.CommandId = commandId;
            this.controlsTriggerEnabledState = controlsTriggerEnabledState;
            this.CommandTriggers = new CommandTriggerCollection(this);
        }

        public string CommandId { get; private set; }

        public CommandTriggerCollection CommandTriggers { get; private set; }

        /// <summary>
        /// A command without a handler cannot run; with handlers, every one must agree.
        /// </summary>
        public bool CanExecute()
        {
            return this.handlers.Count > 0 && this.handlers.TrueForAll(handler => handler.CanExecute());
        }

        public void Execute()
        {
            if (this.CanExecute())
            {
                foreach (CommandHandler handler in this.handlers.ToArray())
                {
                    handler.Execute();
                }
            }

            this.UpdateCommand();
        }

        public void AddHandler(CommandHandler handler)
        {
            this.handlers.Add(handler);
            this.UpdateCommand();
        }

        public virtual void UpdateCommand()
        {
            bool enabled = this.CanExecute();
            if (!this.controlsTriggerEnabledState || enabled == this.canExecute)
            {
                return;
            }

            this.canExecute = enabled;
            foreach (CommandTrigger trigger in this.CommandTriggers)
            {
                trigger.Enabled = enabled;
            }
        }

        internal void Bind(CommandTrigger trigger)
        {
            trigger.Command = this;
            this.UpdateCommand();
            if (this.controlsTriggerEnabledState)
            {
                trigger.Enabled = this.canExecute;
            }
        }
    }

    /// <summary>
    /// The triggers of one command; adding a trigger binds it to the command.
    /// </summary>
    public class CommandTriggerCollection : Collection<CommandTrigger>
    {
        private readonly Command command;

        internal CommandTriggerCollection(Command command)
        {
            this.command = command;
        }

        protected override void InsertItem(int index, CommandTrigger item)
        {
            base.InsertItem(index, item);
            this.command.Bind(item);
        }
    }

    /// <summary>
    /// A UI element bound to a command: using the element runs the command.
    /// </summary>
    public abstract class CommandTrigger : IDisposable
    {
        internal ICommand Command { get; set; }

        public abstract bool Checked { get; set; }

        public abstract bool Enabled { get; set; }

        /// <summary>
        /// Unhooks the trigger from its UI element; the owner removes it from the command.
        /// </summary>
        public abstract void Dispose();

        protected void OnTriggered(object sender, EventArgs e)
        {
            if (this.Command != null)
            {
                this.Command.Execute();
            }
        }
    }

    public class ToolStripMenuItemCommandTrigger : CommandTrigger
    {
        private readonly ToolStripMenuItem item;

        /// <param name="item">The menu item; null gives a trigger that only keeps its state.</param>
        public ToolStripMenuItemCommandTrigger(ToolStripMenuItem item)
        {
            this.item = item ?? new ToolStripMenuItem();
            this.item.Click += this.OnTriggered;
        }

        public override bool Checked
        {
            get { return this.item.Checked; }
            set { this.item.Checked = value; }
        }

        public override bool Enabled
        {
            get { return this.item.Enabled; }
            set { this.item.Enabled = value; }
        }

        public override void Dispose()
        {
            this.item.Click -= this.OnTriggered;
        }
    }

    /// <summary>
    /// A trigger on a control: the control's Enabled follows the command; the check mark is kept.
    /// </summary>
    public abstract class ControlCommandTrigger : CommandTrigger
    {
        private readonly Control control;
        private bool isChecked;

        protected ControlCommandTrigger(Control control)
        {
            this.control = control;
        }

        public override bool Checked
        {
            get { return this.isChecked; }
            set { this.isChecked = value; }
        }

        public override bool Enabled
        {
            get { return this.control.Enabled; }
            set { this.control.Enabled = value; }
        }
    }

    public class ButtonCommandTrigger : ControlCommandTrigger
    {
        private readonly Button button;

        public ButtonCommandTrigger(Button button)
            : base(button)
        {
            this.button = button;
            this.button.Click += this.OnTriggered;
        }

        public override void Dispose()
        {
            this.button.Click -= this.OnTriggered;
        }
    }

    public class LinkLabelCommandTrigger : ControlCommandTrigger
    {
        private readonly LinkLabel link;

        public LinkLabelCommandTrigger(LinkLabel link)
            : base(link)
        {
            this.link = link;
            this.link.LinkClicked += this.OnLinkClicked;
        }

        public override void Dispose()
        {
            this.link.LinkClicked -= this.OnLinkClicked;
        }

        private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OnTriggered(sender, e);
        }
    }

    /// <summary>
    /// The commands of the application by id; an unknown id reads as null.
    /// </summary>
    public class CommandCollection : IEnumerable<Command>
    {
        private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

        public Command this[string commandId]
        {
            get
            {
                Command command;
                lock (this.commands)
                {
                    this.commands.TryGetValue(commandId, out command);
                }

                return command;
            }
        }

        public bool Contains(string commandId)
        {
            return this[commandId] != null;
        }

        internal void Add(Command command)
        {
            lock (this.commands)
            {
                this.commands[command.CommandId] = command;
            }
        }

        public IEnumerator<Command> GetEnumerator()
        {
            lock (this.commands)
            {
                return new List<Command>(this.commands.Values).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The application's commands. A command added again under the same id replaces the earlier one.
    /// </summary>
    public static class CommandRepository
    {
        private static readonly CommandCollection commands = new CommandCollection();

        public static CommandCollection Commands
        {
            get { return commands; }
        }

        public static void AddCommand(Command command)
        {
            commands.Add(command);
        }

        /// <summary>
        /// Brings every trigger in line with its command before the message loop starts.
        /// </summary>
        public static void Initialize()
        {
            UpdateCommands();
        }

        public static void UpdateCommands()
        {
            foreach (Command command in commands)
            {
                command.UpdateCommand();
            }
        }
    }

    /// <summary>
    /// Attaches the handlers of a form to commands of the repository by id.
    /// </summary>
    public class CommandBinder
    {
        private readonly Form owner;
        private readonly List<string> boundCommandIds = new List<string>();

        public CommandBinder(Form owner)
        {
            this.owner = owner;
        }

        public string Name { get; set; }

        public void RegisterHandler(string commandId, CommandHandler handler)
        {
            Command command = CommandRepository.Commands[commandId];
            if (command == null)
            {
                throw new ArgumentException("No command is registered with the id " + commandId + ".", "commandId");
            }

            command.AddHandler(handler);
            this.boundCommandIds.Add(commandId);
        }

        /// <summary>
        /// Updates the bound commands, so triggers added since registration show their state.
        /// </summary>
        public void RefreshCommandBinder(Form owner)
        {
            if (owner != this.owner)
            {
                return;
            }

            foreach (string commandId in this.boundCommandIds)
            {
                Command command = CommandRepository.Commands[commandId];
                if (command != null)
                {
                    command.UpdateCommand();
                }
            }
        }
    }
}
