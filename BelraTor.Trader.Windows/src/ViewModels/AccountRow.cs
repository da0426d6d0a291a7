using CommunityToolkit.Mvvm.ComponentModel;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using System.Windows;
using System.Windows.Media;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>One row of the Accounts page — the broker logo beside the login, the server details and the
/// demo / live flag.</summary>
public sealed partial class AccountRow(SavedAccount account) : ObservableObject
{
    /// <summary>
    /// Get-only; Title, Details, Badge and IsDemo are read from it and raise no change events of
    /// their own.
    /// </summary>
    public SavedAccount Account { get; } = account;
    public long Login => Account.Login;

    /// <summary>The login — followed by the name when there is one.</summary>
    public string Title => Account.Name.Length > 0 ? $"{Account.Login}  ·  {Account.Name}" : Account.Login.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Broker · server · group · leverage.</summary>
    public string Details =>
        (Account.BrokerName is { Length: > 0 } broker ? broker + "  ·  " : string.Empty) +
        (Account.Group.Length > 0 ? $"{Account.ServerName}  ·  {Account.Group}  ·  1:{Account.Leverage}" : Account.ServerName);

    /// <summary>The flag's caption — demo or live.</summary>
    public string Badge => Loc.Get(Account.IsDemo ? "DemoShort" : "LiveShort");
    public bool IsDemo => Account.IsDemo;

    /// <summary>The broker's logo from the logo cache.</summary>
    public ImageSource? Logo { get; } = AppHost.LogoImage(AppHost.Logos.Load(account.LogoSha256), 48);

    /// <summary>
    /// Logo is set once at construction, so this needs no change event; Collapsed takes no layout
    /// space when the cache has no logo.
    /// </summary>
    public Visibility LogoVisibility => Logo is null ? Visibility.Collapsed : Visibility.Visible;

    [ObservableProperty]
    public partial bool IsCurrent { get; set; }
}
