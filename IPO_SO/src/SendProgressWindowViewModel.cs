/*
 * Sends a batch of outgoing records one at a time and tallies the results for the progress window.
 * StartSendAsync first tries to lock every record under a sender lock. Records it could not lock
 * are marked blocked. The others are sent with organisation settings that are loaded once and
 * reused, and each send is counted by the progress state it leaves on the record. After the lock
 * is released, a summary is built, logged and published through Messages, and CanClose is raised.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace IPO_SO
{
	internal sealed class SendProgressWindowViewModel : BaseSoViewModel
	{
		/// <summary>
		/// The three counters are plain properties with no change notification, so they are read
		/// only after sending finishes.
		/// </summary>
		public int SuccessSentCount { get; set; }
		public int FailedSentCount { get; set; }
		public int BlockedSentCount { get; set; }
		private string _Messages;
		public string Messages
		{
			get => _Messages;
			set => SetPropertyCustom(ref _Messages, value, "Messages");
		}

		private bool _CanClose;
		public bool CanClose
		{
			get => _CanClose;
			set => SetPropertyCustom(ref _CanClose, value, "CanClose");
		}

		public ObservableCollection<OutRcViewModel> Docs { get; set; } = new ObservableCollection<OutRcViewModel>();

		public async Task StartSendAsync()
		{
			MyOrgStoredSettings ss = null;
			using (OutRcLocker locker = new OutRcLocker(CheckinTypeKind.Rc_sender))
			{
				locker.TryLock(Docs.ToArray());
				foreach (OutRcViewModel rc in Docs)
				{
					rc.ProgressLocked = false;
					if (!locker.LockedIsns.Contains(rc.Isn))
					{
						rc.SentProgress = SendProgressKind.blockedBySomeone;
					}
					else
					{
						// Settings are fetched only when the first locked record is reached, so
						// nothing is loaded if every record is blocked.
						if (ss == null) ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
						using (AppealSender sender = new AppealSender(ss))
						{
							try
							{
								await sender.SendAsync(rc);
							}
							catch (Exception ex)
							{
								Sender_Logger.Instance.Write(ex.GetRootMessage(), "StartSendAsync");
								rc.SentProgress = SendProgressKind.error;
								EdExtensions.EdMessa.ShowError("РК №" + rc.Number + " от " + rc.DocDat.ToShortDateString() + ":\r\n" + ex.GetRootMessage(), "Ошибка");
								// A failed send marks the record as error and adds to neither
								// counter, then moves on to the next record.
								continue;
							}

							// Any other progress state left after a send adds to no counter, so
							// the three counters together can be less than Docs.Count.
							switch (rc.SentProgress)
							{
								case SendProgressKind.appealSentSo_and_LocallyAccepted:
									++SuccessSentCount;
									break;
								case SendProgressKind.appealSentSo_but_LocallyError:
									++FailedSentCount;
									break;
							}
						}
					}
				}
				// For example, with 5 records of which 3 were locked, BlockedSentCount is 2.
				BlockedSentCount = Docs.Count - locker.LockedIsns.Count;
			}
			this.Messages = "Всего для отправки: " + Docs.Count + "\r\n" + "Принято в СО: " + SuccessSentCount + "\r\n" + "Не принято в СО: " + FailedSentCount + "\r\n" + "Выполняется другим пользователем: " + BlockedSentCount;
			this.CanClose = true;
			Sender_Logger.Instance.Write(this.Messages, "StartSendAsync");
		}
	}
}
