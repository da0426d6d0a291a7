using System.Windows;
using System.Windows.Controls;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Algo;

/// <summary>Tracks the studio's unsaved edits and asks to save them before they are replaced.</summary>
/// <param name="owner">The studio, over which the question opens.</param>
/// <param name="name">The algo's name as the studio shows it.</param>
/// <param name="save">Saves the editor's text to the library.</param>
public sealed class StudioDraft(Window owner, Func<string> name, Func<Task> save)
{
    private bool _edited;

    /// <summary>The editor holds text the library does not: typed, from a template or imported.</summary>
    public void Edited() => _edited = true;

    /// <summary>The editor holds what the library holds.</summary>
    public void Saved() => _edited = false;

    /// <summary>
    /// Runs <paramref name="replace"/>, which puts other text into the editor, after asking whether
    /// unsaved edits are saved first; <paramref name="discard"/> replaces them without asking.
    /// True: saved, then replaced. Null: replaced with nothing saved. False: cancelled, the edits
    /// stay and nothing is replaced.
    /// </summary>
    public async Task<bool?> ReplaceAsync(Action replace, bool discard)
    {
        if (!_edited || discard)
        {
            replace();

            return null;
        }

        var answer = await AskAsync();
        if (answer == false)
        {
            return false;
        }

        if (answer == true)
        {
            await save();
        }

        replace();

        return answer;
    }

    /// <summary>Yes saves (true), No gives the edits up (null), Cancel or closing keeps them (false).</summary>
    private async Task<bool?> AskAsync()
    {
        var message = Loc.Format("Algo_SaveChanges", name());
        // An automatic answer (QA) says yes or no, as for the other questions.
        if (Dialogs.AutoAnswer is { } auto)
        {
            return auto(message) ? true : null;
        }

        // Never open a modal synchronously from a click.
        await Task.Yield();
        var yes = Dialogs.Button(Loc.Get("Yes"), true, true, false);
        var no = Dialogs.Button(Loc.Get("No"), false, false, false);
        var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
        var window = Dialogs.Make(
            Loc.Get("Algo_Save"),
            new StackPanel { Children = { Dialogs.Label(message, "TextBrush", 13), Dialogs.Buttons(yes, no, cancel) } },
            440
        );
        window.Owner = owner;
        bool? answer = false;
        yes.Click += (_, _) =>
        {
            answer = true;
            window.Close();
        };
        no.Click += (_, _) =>
        {
            answer = null;
            window.Close();
        };
        window.ShowDialog();

        return answer;
    }
}
