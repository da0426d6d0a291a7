/*
 * Round-trips AppSettings through a folder: Load reads or creates settings there, Remember and the
 * chart and drawing collections change it, and Save writes it back. The tests also check that a
 * later Load restores the accounts, the one-click option, chart indicators and drawings, and that
 * an unreadable file is set aside while defaults load.
 */
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Tests.Core;

public class AppSettingsTests
{
    [Fact]
    public void Saved_accounts_prefs_charts_and_drawings_load_back()
    {
        // Each test gets a fresh temporary folder, so no earlier settings file is read.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = AppSettings.Load(folder);
        var server = new ServerProfile("Local", "ws://127.0.0.1:5990/ws", true);
        // Remember returns the account record for this server and login. Its Key is what
        // CurrentAccountKey later points at.
        var account = settings.Remember(server, 1001);
        account.Group = "Demo\\USD";
        (settings.LastServer, settings.LastLogin, settings.CurrentAccountKey) = (server.Name, 1001, account.Key);
        settings.OneClickTrading = true;
        settings.Charts[0].Indicators.Add(IndicatorSpec.Of("rsi"));
        var fib = DrawingCatalog.New(DrawingKind.Fibonacci, false);
        fib.Levels = DrawingCatalog.LegacyLevels(DrawingKind.Fibonacci);
        settings.Drawings["EURUSD"] = [fib];
        // Save reports failure as false, and LastSaveError is shown as the assertion message.
        Assert.True(settings.Save(), settings.LastSaveError);

        var loaded = AppSettings.Load(folder);
        // LastAccount is resolved through CurrentAccountKey, and here the key given is the server
        // name and login joined by a bar.
        loaded.CurrentAccountKey = "Local|1001";
        Assert.Equal(server, loaded.LastAccount!.Server);
        Assert.True(loaded.LastAccount.IsDemo);
        Assert.True(loaded.OneClickTrading);
        Assert.Equal("rsi", loaded.Charts[0].Indicators[0].Id);
        var drawing = Assert.Single(loaded.Drawings["EURUSD"]);
        Assert.Equal((fib.Id, DrawingKind.Fibonacci), (drawing.Id, drawing.Kind));
        Assert.Null(drawing.Levels); // an old ladder goes back to the catalog's
    }

    [Fact]
    public void A_broken_file_is_kept_aside_and_defaults_load()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Content that is not JSON makes Load move it to a settings.json.broken-* file and fall
        // back to defaults, with ServerProfile.Home as the first server.
        File.WriteAllText(Path.Combine(folder, "settings.json"), "{ not json");
        var settings = AppSettings.Load(folder);
        Assert.Equal(ServerProfile.Home, settings.Servers[0]);
        Assert.Single(Directory.GetFiles(folder, "settings.json.broken-*"));
    }
}
