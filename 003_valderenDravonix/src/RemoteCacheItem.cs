/*
 * Holds one computer's remote info together with its current command pack, keeping both tied to
 * the same computer ID. Updates whose computer ID differs from the stored one are ignored. A new
 * pack can replace the current one only while the current one is neither queued nor processing,
 * which is the same condition IsAcceptPack reports. Finishing or cancelling a pack empties its
 * content list.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix
{
	class RemoteCacheItem
	{
		RemoteInfo m_info;
		RemotePack m_pack;

		public RemoteInfo Info
		{
			get { return m_info; }
		}
		public RemotePack Pack
		{
			get { return m_pack; }
		}

		public RemoteCacheItem(RemoteInfo info)
		{
			m_info = info;
			m_pack = new RemotePack();
			m_pack.ComputerID = m_info.ComputerID;
		}

		public void UpdateInfo(RemoteInfo info)
		{
			//not allow change computer id
			if (info.ComputerID == m_info.ComputerID)
			{
				m_info.Update(info);
			}
		}

		public void UpdateRelation(int computerID)
		{
			if (computerID == m_info.ComputerID)
			{
				//in sync thread
				m_info.RelationID = -5;
			}
		}

		public void FinishSync(int computerID)
		{
			if (computerID == m_info.ComputerID)
			{
				m_info.RelationID = 0;
			}
		}

		public void UpdatePack(RemotePack pack)
		{
			if (pack.ComputerID == m_pack.ComputerID)
			{
				if (m_pack.Status == CommandStatus.Queue || m_pack.Status == CommandStatus.Process)
				{
					//not allow update command
					return;
				}
				m_pack = pack;
			}
		}

		public void FinishPack(RemotePack pack)
		{
			// Finishing requires both the computer ID and the command pack ID to match, so a
			// result for any other pack of this computer is ignored.
			if (pack.ComputerID == m_pack.ComputerID && pack.CommandPackID == m_pack.CommandPackID)
			{
				m_pack = pack;
				//clear mem
				m_pack.Content.Clear();
			}
		}

		public void CancelPack()
		{
			m_pack.Status = CommandStatus.Cancel;
			m_pack.FinishTime = DateTime.UtcNow;
			//clear mem
			m_pack.Content.Clear();
		}

		public bool IsAcceptPack()
		{
			bool bAccept = true;
			if (m_pack.Status == CommandStatus.Queue || m_pack.Status == CommandStatus.Process)
			{
				bAccept = false;
			}
			return bAccept;
		}
	}
}
