/*
 * A UserControl that places the renderer's output inside a vertical ScrollViewer and ties it to a
 * ScriptRunner. Each Completed event re-renders the result, while the renderer's changed values
 * and pressed buttons go back to the current runner. Render saves the scroll offset and focused
 * key before replacing the content and restores them after layout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SysaRio;

namespace SysaRioView;

/// <summary>Готова за вграждане част от формата: рисува резултата от <see cref="ScriptRunner"/>.</summary>
public class ScriptPanel : UserControl
{
    private readonly ScrollViewer _scroll;
    private readonly Border _host;
    private readonly ScriptRenderer _renderer = new();
    private ScriptRunner? _runner;

    public ScriptPanel()
    {
        _host = new Border { Padding = new Thickness(22, 18, 22, 22) };
        _scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _host,
        };
        Content = _scroll;

        SetResourceReference(BackgroundProperty, "PE.Brush.Surface");
        SetResourceReference(ForegroundProperty, "PE.Brush.Ink");
        SetResourceReference(FontFamilyProperty, "PE.Font.Text");
        SetResourceReference(FontSizeProperty, "PE.FontSize.Body");

        // The handlers read _runner when they fire, so they follow a runner set later and do
        // nothing while none is set.
        _renderer.ValueChanged += (_, e) => _runner?.SetValue(e.Key, e.Value);
        _renderer.ButtonPressed += (_, e) => _runner?.PressButton(e.Key);
        _renderer.SourceRequested += (_, e) => SourceRequested?.Invoke(this, e);
    }

    public ScriptRenderer Renderer => _renderer;

    public ScriptRunner? Runner
    {
        get => _runner;
        set
        {
            // Setting the same runner again is ignored, so it is never subscribed twice. The old
            // runner is unsubscribed so it no longer redraws this panel.
            if (ReferenceEquals(_runner, value)) return;
            if (_runner != null)
                _runner.Completed -= Runner_Completed;

            _runner = value;

            if (_runner != null)
                _runner.Completed += Runner_Completed;
        }
    }

    public ScriptRunResult? LastResult { get; private set; }

    public event EventHandler<ScriptRunCompletedEventArgs>? Rendered;
    public event EventHandler<ScriptSourceEventArgs>? SourceRequested;

    private void Runner_Completed(object? sender, ScriptRunCompletedEventArgs e)
    {
        Render(e.Result);
        Rendered?.Invoke(this, e);
    }

    public void Render(ScriptRunResult? result)
    {
        LastResult = result;

        double scroll = _scroll.VerticalOffset;
        string? focused = _renderer.FocusedKey;

        // A null result renders an empty root with no message.
        var root = result != null ? result.Root : new UiRoot();

        // The error is added to the result's own root, and only if that root holds no UiError
        // already.
        if (result?.Error != null && !root.Children.OfType<UiError>().Any())
            root.Add(new UiError { Line = result.Error.Line, Message = result.Error.ToString() });

        // The stop message appears only when nothing else would be shown.
        if (result?.WasStopped == true && root.Children.Count == 0)
            root.Add(new UiMessage { Kind = MessageKind.Info, Text = "Скриптът спря." });

        _host.Child = _renderer.Render(root);

        // Loaded priority runs after the new content has been laid out, so the offset and focus
        // apply to it.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
        {
            _scroll.ScrollToVerticalOffset(scroll);
            _renderer.RestoreFocus(focused);
        }));
    }
}
