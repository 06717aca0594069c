using System;
using System.Windows.Input;
using Autodesk.Windows;

namespace ODMAManagedArx
{
    /// <summary>
    /// Wraps the application menu's initial command handler: every command is passed on to it, and
    /// ReturnInitialHandler puts it back on the menu.
    /// </summary>
    class MenuCommandHandler : ICommand
    {
        private readonly ICommand m_InitialHandler;

        public MenuCommandHandler(ICommand initialHandler)
        {
            m_InitialHandler = initialHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add { m_InitialHandler.CanExecuteChanged += value; }
            remove { m_InitialHandler.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_InitialHandler.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_InitialHandler.Execute(parameter);
        }

        public void ReturnInitialHandler()
        {
            ComponentManager.ApplicationMenu.CommandHandler = m_InitialHandler;
        }
    }
}
