using System;
using System.Collections.Generic;
using System.Linq;

namespace valderen.Dravonix
{
	/// <summary>
	/// Reports whether the last m_maxCount calls of IsRepeated came within m_timeLimit minutes of
	/// each other.
	/// </summary>
	public class EventTrack
	{
		System.Collections.Generic.List<System.DateTime> m_vAllTracks = new System.Collections.Generic.List<System.DateTime>();

		public EventTrack()
		{
			Duration = new System.TimeSpan();
		}

		private int m_maxCount = 3;
		public void SetMaxCount(int count)
		{
			m_maxCount = count;
		}
		private double m_timeLimit = 1.0;
		public void SetTimeLimit(double limit)
		{
			m_timeLimit = limit;
		}
		public System.TimeSpan Duration
		{
			get;set;
		}

		public void Release()
		{
			m_vAllTracks.Clear();
			// After Release, Clear and IsRepeated throw because the list is null.
			m_vAllTracks = null;
		}

		public void Clear()
		{
			m_vAllTracks.Clear();
		}

		public bool IsRepeated()
		{
			bool bResult = false;
			m_vAllTracks.Add(System.DateTime.UtcNow);
			if (m_vAllTracks.Count >= m_maxCount)
			{
				Duration = new TimeSpan();
				// Sums the gaps between the newest m_maxCount timestamps, which is the span from
				// the oldest of them to the newest.
				for (int i = m_vAllTracks.Count - 1; i > m_vAllTracks.Count - m_maxCount; i--)
				{
					Duration += m_vAllTracks[i] - m_vAllTracks[i - 1];
				}

				if (Config.Instance.Data.ShowAdvanceMode)
					RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Event check repeated, count: {0}, time: {1}.", m_vAllTracks.Count, Duration.ToString()));

				// With the defaults, three calls at 0 s, 20 s and 50 s give 50 s, under one
				// minute, so the event counts as repeated.
				if (Duration.TotalMinutes < m_timeLimit)
					bResult = true;
			}

			//safe logic
			if (m_vAllTracks.Count > 100)
				Clear();

			return bResult;
		}
	}
}
