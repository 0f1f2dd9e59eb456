/*
 * Shows a message: SetMessage must be called before Init, which copies the message into the label.
 */
using UnityEngine;

public class MessageWidget : BaseWidget 
{
	private string message;
	public UILabel messageLabel;

	public void SetMessage(string message)
	{
		this.message = message;
	}

	public override void OnInitWidget()
	{
		messageLabel.text = message;
	}
}
