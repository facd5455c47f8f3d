/*
 * Attaches the exported probe to one of its attachment points, or clears its attachment, when
 * performed; the exported enum picks which.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetAttachableProbeParent : SyvelioAction
{
	[Export] private VALLANOR.Tools.Probes.AttachableProbe _attachableProbe;
	
	[Export] private AttachmentType _attachmentType = AttachmentType.FirstAttachmentPoint;
	
	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _attachableProbe);
	}
	
	public override void Perform()
	{
		if (_attachmentType == AttachmentType.ClearAttachment)
		{
			_attachableProbe.ClearAttachment();
			return;
		}
		// The enum's ordinal is used as the point index: first gives 0, second 1, third 2;
		// ClearAttachment returns above and never reaches here.
		_attachableProbe.SetAttachment((int) _attachmentType);
		
	}
	
	private enum AttachmentType
	{
		FirstAttachmentPoint,
		SecondAttachmentPoint,
		ThirdAttachmentPoint,
		ClearAttachment
	}
}
