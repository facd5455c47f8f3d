/*
 * Swaps the installation tester's display between its RCD screen and its RCD sequence results
 * screen, in the direction set by the exported action type.
 */
using System;

using Godot;
using Syvelio.Authoring.Actions;

using Installationtester = VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationTesterSetRCDtSequenceScreenAction : SyvelioAction
{
    private enum RCDtSequenceScreenActionType { ShowSequenceResults, HideSequenceResults }

    [Export] private Installationtester.InstallationTester _installationTester;
    [Export] private RCDtSequenceScreenActionType _actionType = RCDtSequenceScreenActionType.ShowSequenceResults;

    public override void Perform()
    {
        var rcdScreen = _installationTester.Screen.RCDScreen;
        var sequenceResultsScreen = _installationTester.Screen.RCDtSequenceResultsScreen;

        switch (_actionType)
        {
            case RCDtSequenceScreenActionType.ShowSequenceResults:
                // The swap happens only when the screen being left is visible, so performing Show
                // twice, or Show while the results are already displayed, changes nothing.
                if (rcdScreen.IsVisible())
                {
                    rcdScreen.Hide();
                    sequenceResultsScreen.Show();
                }
                break;
            case RCDtSequenceScreenActionType.HideSequenceResults:
                if (sequenceResultsScreen.IsVisible())
                {
                    sequenceResultsScreen.Hide();
                    rcdScreen.Show();
                }
                break;
            default:
                // Reached only for an enum value that matches neither declared name.
                throw new ArgumentOutOfRangeException();
        }
    }
}
