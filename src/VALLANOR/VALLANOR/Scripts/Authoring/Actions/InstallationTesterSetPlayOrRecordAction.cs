/*
 * Puts the installation tester into the exported play or record mode each time the action is
 * performed. On the ZS screen, the play or record rectangle is shown to match the mode. The
 * waiting icons on the ZS, R200, RCD and RIso screens are shown only in Record mode.
 */
using Godot;
using Syvelio.Authoring.Actions;

using Installationtester = VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetPlayOrRecordAction : SyvelioAction
{
    public enum PlayOrRecord
    {
        /// <summary>
        /// None hides both ZS rectangles and all four waiting icons.
        /// </summary>
        None,
        Play,
        Record,
    }

    [Export] private Installationtester.InstallationTester _installationTester;
    [Export] private PlayOrRecord _playOrRecord;
    [Export] private bool _isDisconnected;

    public override void Perform()
    {
        var zsScreen = _installationTester.Screen.ZsScreen;
        zsScreen.PlayRect.Visible = _playOrRecord == PlayOrRecord.Play;
        zsScreen.RecordRect.Visible = _playOrRecord == PlayOrRecord.Record;
        zsScreen.WaitingIcon.Visible = _playOrRecord == PlayOrRecord.Record;

        _installationTester.Screen.R200Screen.WaitingIcon.Visible = _playOrRecord == PlayOrRecord.Record;
        // Only the RCD icon also requires _isDisconnected to be false: Record with _isDisconnected
        // true leaves it hidden while the other three icons show.
        _installationTester.Screen.RCDScreen.WaitingIcon.Visible = _playOrRecord == PlayOrRecord.Record && !_isDisconnected;
        _installationTester.Screen.RIsoScreen.WaitingIcon.Visible = _playOrRecord == PlayOrRecord.Record;
    }
}
