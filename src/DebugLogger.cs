/*
 * Keeps three on-screen consoles, for inbound, outbound and other messages, each showing the
 * latest ten messages with the newest at the top. Each log method does nothing unless debug mode
 * is on and its Text is assigned. Otherwise it pushes the message into its own queue, dropping the
 * oldest when full, and rebuilds that console's text from scratch. Debug mode starts from whether
 * the player is a development build and can then be switched from code or from a UI toggle. The
 * first instance becomes Instance and is kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;


namespace LanleVik.Utilities
{
	public class DebugLogger : MonoBehaviour
	{
		#region General Members

		public static DebugLogger Instance;

		public bool InDebugMode;

		public Text InBoundConsole;
		public Text OutBoundConsole;
		public Text OtherLogConsole;

		// Log onscreen
		StringBuilder receiverStringBuilder = new StringBuilder();
		/// <summary>
		/// Scratch array the queue is copied into so it can be read back to front; slots the queue
		/// has not yet reached stay null.
		/// </summary>
		string[] receiverMessageBuffer = new string[MessageBufferCapacity];
		Queue<string> receiverMessageStringQueue = new Queue<string>(MessageBufferCapacity);

		StringBuilder senderStringBuilder = new StringBuilder();
		string[] senderMessageBuffer = new string[MessageBufferCapacity];
		Queue<string> senderMessageStringQueue = new Queue<string>(MessageBufferCapacity);

		StringBuilder generalStringBuilder = new StringBuilder();
		string[] generalMessageBuffer = new string[MessageBufferCapacity];
		Queue<string> generalMessageStringQueue = new Queue<string>(MessageBufferCapacity);

		/// <summary>
		/// Shared size of every queue and copy buffer; CopyTo writes the whole queue into the
		/// buffer, so the queue must never hold more than this.
		/// </summary>
		const int MessageBufferCapacity = 10;
		#endregion

		private void Awake()
		{
            if (Instance == null)
				Instance = this;
			else if (Instance != this)
				Destroy(this.gameObject);

			DontDestroyOnLoad(this.gameObject);

            //debug mode is true tracks build player form that is not optimized
            InDebugMode = Debug.isDebugBuild;

        }
        public void Log(string message)
		{
			//return if not in debugmode
			if (!InDebugMode) return;

			if (OtherLogConsole == null) return;

			// Dropping before enqueueing keeps the queue at ten entries at most, which the
			// ten-slot buffer needs.
			if (generalMessageStringQueue.Count >= MessageBufferCapacity)
			{
				generalMessageStringQueue.Dequeue();
			}
			generalMessageStringQueue.Enqueue(message);
			generalStringBuilder.Clear();
			// The oldest message lands in slot 0, and reading from the last slot down puts the
			// newest first: with messages a, b, c, slots 9 to 3 are null and add empty lines, then
			// c, b and a follow.
			generalMessageStringQueue.CopyTo(generalMessageBuffer, 0);
			for (int ii = generalMessageBuffer.Length - 1; ii >= 0; ii--)
			{
				generalStringBuilder.AppendLine(generalMessageBuffer[ii]);
			}
			OtherLogConsole.text = generalStringBuilder.ToString();
		}

		public void LogInBound(string message)
		{
			//return if not in debugmode
			if (!InDebugMode) return;

			if (InBoundConsole == null) return;
			
			if (receiverMessageStringQueue.Count >= MessageBufferCapacity)
			{
				receiverMessageStringQueue.Dequeue();
			}
			receiverMessageStringQueue.Enqueue(message);
			receiverStringBuilder.Clear();
			receiverMessageStringQueue.CopyTo(receiverMessageBuffer, 0);
			for (int ii = receiverMessageBuffer.Length - 1; ii >= 0; ii--)
			{
				receiverStringBuilder.AppendLine(receiverMessageBuffer[ii]);
			}
			InBoundConsole.text = receiverStringBuilder.ToString();
		}
		public void LogOutBound(string message)
		{
			//return if not in debugmode
			if (!InDebugMode) return;

			if (OutBoundConsole == null) return;

			if (senderMessageStringQueue.Count >= MessageBufferCapacity)
			{
				senderMessageStringQueue.Dequeue();
			}
			senderMessageStringQueue.Enqueue(message);
			senderStringBuilder.Clear();
			senderMessageStringQueue.CopyTo(senderMessageBuffer, 0);
			for (int ii = senderMessageBuffer.Length - 1; ii >= 0; ii--)
			{
				senderStringBuilder.AppendLine(senderMessageBuffer[ii]);
			}
			OutBoundConsole.text = senderStringBuilder.ToString();
		}
		public void ToggleDebugMode(bool onOff)
		{
			InDebugMode = onOff;
		}

        public void ToggleDebugeMode(Toggle toggle)
        {
			// Lets a UI Toggle drive the same flag as ToggleDebugMode.
			InDebugMode = toggle.isOn;
        }
    }
}
