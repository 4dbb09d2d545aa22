/*
 * Keeps the latest progress percentage and description, and on each Report sends a copy to every
 * listener of progressEvent.
 */
using UnityEngine.Events;

namespace UnityEngine.Evnotec.UnitySDK
{
	public class ProgressReporter
	{
		public struct ProgressState
		{
			public float Percentage;
			public string Description;

			public ProgressState(float percentage, string description)
			{
				Percentage = percentage;
				Description = description;
			}
		}

		public ProgressState progressState;
		public UnityEvent<ProgressState> progressEvent = new UnityEvent<ProgressState>();

		public ProgressReporter()
		{
			progressState = new ProgressState(0, "");
		}

		public void Report(float percentage, string description)
		{
			progressState.Percentage = percentage;
			progressState.Description = description;
			progressEvent.Invoke(progressState);
		}

		/// <summary>
		/// Keeps the previous description, so a bare percentage update still carries the last
		/// message.
		/// </summary>
		public void Report(float percentage)
		{
			progressState.Percentage = percentage;
			progressEvent.Invoke(progressState);
		}
	}
}
