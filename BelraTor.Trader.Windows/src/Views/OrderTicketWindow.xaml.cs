/*
 * Order ticket window that shows numbers in Latin digits and closes on Escape. On load it focuses
 * the volume box with its text selected, so typing replaces the volume.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

public partial class OrderTicketWindow : Window
{
    public OrderTicketWindow()
    {
        InitializeComponent();
        // Numbers in Latin digits, as in every window Dialogs.Make builds.
        Dialogs.LatinDigits(this);
        // The en-GB language makes the expiry picker format dates in day-month-year order.
        ExpiryDate.Language = XmlLanguage.GetLanguage("en-GB");
        DemoSignupDialog.Themed(ExpiryDate);
        Loaded += (_, _) => { VolumeBox.Focus(); VolumeBox.SelectAll(); };
    }

    public OrderTicketViewModel ViewModel => (OrderTicketViewModel)DataContext;

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape) { Close(); e.Handled = true; }
    }
}
