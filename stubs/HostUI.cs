// Stand-in for the WPF desktop host's plug-in contract and shell types. The host's screens and
// windows are not rebuilt: these are the members the plug-in calls, and the message box is WPF's own.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BelneLia.AspenFeedstockAssayManager.UI.Infrastructure
{
    /// <summary>
    /// What the host loads: it constructs the plug-in, calls Initialize, puts the commands of
    /// GetUICommandList on its ribbon, and calls Exit when it closes.
    /// </summary>
    public abstract class AFAMBasicPlugIn
    {
        public bool Error { get; set; }

        public abstract bool Initialize(object args);

        public abstract void Exit();

        public abstract IEnumerable<IAfamPlugInCommand> GetUICommandList();
    }

    /// <summary>
    /// One ribbon button: the tab and group it stands in, its name, caption, command and tooltip.
    /// </summary>
    public interface IAfamPlugInCommand
    {
        string TabItemName { get; }
        string GroupItemName { get; }
        string GroupItemDisplayName { get; }
        string ControlItemName { get; }
        string ControlItemDisplayName { get; }
        ICommand ImplementCommand { get; }
        string sToolTip { get; }
    }

    public class AfamPlugInCommand : IAfamPlugInCommand
    {
        public string TabItemName { get; set; }
        public string GroupItemName { get; set; }
        public string GroupItemDisplayName { get; set; }
        public string ControlItemName { get; set; }
        public string ControlItemDisplayName { get; set; }
        public ICommand ImplementCommand { get; set; }
        public string sToolTip { get; set; }
    }

    public enum AFAMMessageBoxWindowButton
    {
        OK
    }

    public enum AFAMMessageBoxWindowImage
    {
        Exclamation
    }

    public static class AFAMMessageBoxWindow
    {
        /// <summary>
        /// Shows the text in WPF's message box; the help file and topic have no help viewer here.
        /// </summary>
        public static void Show(string text, string caption, AFAMMessageBoxWindowButton button, AFAMMessageBoxWindowImage image, bool showHelp, int defaultButton, string helpFile, int helpTopic)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}

namespace BelneLia.AspenFeedstockAssayManager.UI.Modules
{
    public class AFAMBasicScreen
    {
        public int ScreenType { get; set; }
    }
}

namespace BelneLia.Visualisation.CommonShell
{
    public class CommonShellWindow : Window
    {
        public object ActiveScreen { get; set; }
    }
}
