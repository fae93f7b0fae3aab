/*
 * Logs suspend and resume pairs with a running count, the battery's remaining power and the
 * elapsed times. Suspend and Resume record timestamps and readings when the power mode changes.
 * CheckRecord is called repeatedly and writes the resume log line once, as soon as the sampler has
 * a sample newer than the one seen at resume.
 */
using System;
using valderen.Dravonix;
using Microsoft.Win32;
using ClientAP.Hardware;

namespace ClientAP.Model
{
    //實作 Suspend/Resume紀錄, 位於Task thread中
    //1. 記錄Suspend/Resume時間
    //2. 記錄進入、離開Suspend的電量
    internal class SuspendRecorder
    {
        DateTime m_resumeTime;
        DateTime m_suspendTime;
        DateTime m_resumeSampleTime;
        bool m_resumeRecorded;
        PowerModes m_mode = PowerModes.StatusChange;
        int m_count =0;
        int m_suspendPower = 0;

        public SuspendRecorder()
        {
        }

        public void Suspend(HardwareSampler computer)
        {
            m_mode = PowerModes.Suspend;
 

            m_count++;
            m_suspendTime = DateTime.UtcNow;
            TimeSpan Duration = new TimeSpan();
            // Before the first resume, m_resumeTime is the default value with zero ticks, so the
            // logged duration stays zero.
            if (m_resumeTime.Ticks > 0)
                Duration = m_suspendTime - m_resumeTime;

            m_suspendPower = computer.GetRemainPower();
            RuntimeLog.Instance.Log(LogStatus.Default, String.Format("Start suspend computer, count:{0}, capacity: {1}, mode:{2}, power: {3}mA, duration: {4}.", m_count.ToString(), computer.Monitor.Capacity.ToString(), computer.Monitor.PowerStatus.ToString(), computer.GetRemainPower(),Duration.ToString()));
        }

        public void Resume(HardwareSampler computer)
        {
            m_mode = PowerModes.Resume;
            m_resumeRecorded = false;
            m_resumeTime = DateTime.UtcNow;
            // Snapshot of the last sample time, so CheckRecord waits for a fresh reading instead
            // of logging pre-suspend values.
            m_resumeSampleTime = computer.LastSampler;
        }

        public void CheckRecord(HardwareSampler computer)
        {
            if (m_mode == PowerModes.Resume && m_resumeRecorded == false)
            {
                //當SyncBattery所驅動的採樣完成時, 完成Record
                if (computer.LastSampler.Ticks > m_resumeSampleTime.Ticks)
                {
                    m_resumeRecorded = true;
                    m_resumeSampleTime = computer.LastSampler;
                    // Duration is the time spent suspended. lost_power is resume power minus
                    // suspend power, so a drop shows as negative: 3000 then 2900 gives -100.
                    TimeSpan Duration = m_resumeTime - m_suspendTime;
                    var resume_power = computer.GetRemainPower();
                    RuntimeLog.Instance.Log(LogStatus.Default, String.Format("Finish resume computer, count:{0}, capacity: {1}, mode:{2}, power: {3}mA, lost_power:{4}mA, duration: {5}.", m_count.ToString(), computer.Monitor.Capacity.ToString(), computer.Monitor.PowerStatus.ToString(), resume_power.ToString(), (resume_power - m_suspendPower).ToString(), Duration.ToString()));

                }
            }
        }
    }
}
