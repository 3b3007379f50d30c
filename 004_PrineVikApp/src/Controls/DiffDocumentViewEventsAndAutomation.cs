/*
 * Defines event data for a diff row (its index, row and column) and for an old/new name pair, plus
 * a UI Automation peer for DiffDocumentView. The peer reports the view as a custom control whose
 * name and read-only value come from the view. Its constructor subscribes to the view's
 * AutomationNavigationChanged event. Each notification raises a Name property change carrying the
 * old and new names, then a LiveRegionChanged event, so assistive tools can announce the new
 * position.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Threading;
using PrineVik.App;
using PrineVik.Core.Diff;

namespace PrineVik.App.Controls;

public sealed class DiffRowEventArgs(int index, DiffRow row, int column = 0) : EventArgs
{
    public int Index { get; } = index;
    public DiffRow Row { get; } = row;
    public int Column { get; } = column;
}

internal sealed class AutomationNavigationEventArgs(string oldName, string newName) : EventArgs
{
    public string OldName { get; } = oldName;
    public string NewName { get; } = newName;
}

internal class DiffDocumentViewAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
{
    /// <summary>
    /// The constructor only accepts a DiffDocumentView, so this cast of Owner holds.
    /// </summary>
    private DiffDocumentView View => (DiffDocumentView)Owner;

    public DiffDocumentViewAutomationPeer(DiffDocumentView owner) : base(owner)
    {
        owner.AutomationNavigationChanged += OnNavigationChanged;
    }

    protected override string GetClassNameCore() => nameof(DiffDocumentView);

    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

    protected override bool IsControlElementCore() => true;

    protected override bool IsContentElementCore() => true;

    protected override string GetNameCore() => View.AutomationName;

    /// <summary>
    /// Polite lets live region announcements wait until current speech finishes rather than
    /// interrupting it.
    /// </summary>
    protected override AutomationLiveSetting GetLiveSettingCore() => AutomationLiveSetting.Polite;

    /// <summary>
    /// Only the Value pattern is served by the peer itself; every other pattern request goes to the
    /// base peer.
    /// </summary>
    public override object? GetPattern(PatternInterface patternInterface) =>
        patternInterface == PatternInterface.Value ? this : base.GetPattern(patternInterface);

    public bool IsReadOnly => true;

    public string Value => View.AutomationValue;

    /// <summary>
    /// Writes are refused because IsReadOnly reports true.
    /// </summary>
    public void SetValue(string value) => throw new InvalidOperationException();

    private void OnNavigationChanged(object? sender, AutomationNavigationEventArgs e)
    {
        RaiseNameChange(e.OldName, e.NewName);
        RaiseLiveRegionChange();
    }

    internal virtual void RaiseNameChange(string oldName, string newName) =>
        RaisePropertyChangedEvent(AutomationElementIdentifiers.NameProperty, oldName, newName);

    internal virtual void RaiseLiveRegionChange() =>
        RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
}
