/*
 * Routes user actions on the account list to the main view model. Double-click, Enter and the
 * switch handler run its switch-account command, while Delete and the remove handler run its
 * remove-account command, each with the selected row.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

public partial class NavigatorView : UserControl
{
    public NavigatorView() => InitializeComponent();

    MainViewModel? Vm => DataContext as MainViewModel;
    AccountRow? Selected => List.SelectedItem as AccountRow;

    /// <summary>
    /// Nothing runs when the DataContext is not a MainViewModel, and the commands receive null when
    /// no AccountRow is selected.
    /// </summary>
    void OnDoubleClick(object sender, MouseButtonEventArgs e) => Vm?.SwitchAccountCommand.Execute(Selected);

    void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) { Vm?.SwitchAccountCommand.Execute(Selected); e.Handled = true; }
        else if (e.Key == Key.Delete) { Vm?.RemoveAccountCommand.Execute(Selected); e.Handled = true; }
    }

    void OnSwitch(object sender, RoutedEventArgs e) => Vm?.SwitchAccountCommand.Execute(Selected);
    void OnRemove(object sender, RoutedEventArgs e) => Vm?.RemoveAccountCommand.Execute(Selected);
}
