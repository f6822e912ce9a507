/*
 * Stores push messages in the shared MarcelloDB instance and keeps only the newest: every Save
 * writes the item, reloads all messages newest first by ServerDateReceived, deletes those past the
 * keep limit, then raises OnNewEntry. SaveAsync wraps Save on the thread pool, fills a missing
 * title and reports failure as false.
 */
using BraraNo.Shared.BL;
using BraraNo.Shared.DL;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace BraraNo.Shared.DAL
{
    public class PushMessageRepository
    {
        #region Singleton + Ctor
        protected static PushMessageRepository me;

        static PushMessageRepository()
        {
            me = new PushMessageRepository();
        }

        protected PushMessageRepository()
        {

        }
        #endregion

        static public PushMessage Get(object id)
        {
            return MarcelloDatabase.Instance.GetItem<PushMessage>(id);
        }

        static public IEnumerable<PushMessage> GetAll()
        {
            var allEntries = MarcelloDatabase.Instance.GetItems<PushMessage>();
            // A null result from the database becomes an empty list, so callers always get a
            // sequence, ordered newest first.
            var allEntriesTemp = allEntries == null ? new List<PushMessage>() : allEntries;
			if (allEntriesTemp != null)
			{
				allEntriesTemp = allEntriesTemp.OrderByDescending(x => x.ServerDateReceived);
			}
			else
			{
				allEntriesTemp = new List<PushMessage>();
			}
            return allEntriesTemp;
        }

        static public async System.Threading.Tasks.Task<List<PushMessage>> GetAllAsync()
        {
            var result = await System.Threading.Tasks.Task.Run(() => GetAll().ToList());
            return result;
        }

        static public System.Threading.Tasks.Task<bool> SaveAsync(PushMessage item, int countOfKeepMessages = 20)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // An empty title becomes CloudMatic before saving; any exception, including
                    // one thrown by an OnNewEntry handler, gives false.
                    if (string.IsNullOrEmpty(item.EventTitle))
                        item.EventTitle = "CloudMatic";
                    Save(item, countOfKeepMessages);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }
        public delegate void OnNewEntryEvent(PushMessage newEntry);
        
        public static event OnNewEntryEvent OnNewEntry;
        
        static public void Save(PushMessage item, int countOfKeepMessages = 20)
        {
            MarcelloDatabase.Instance.SaveItem<PushMessage>(item);
            
            if (countOfKeepMessages > 0)
            {
                var allMessages = GetAll().ToList();
                if (allMessages.Count > countOfKeepMessages)
                {
                    // Indexes at or past the limit hold the oldest messages: with a limit of 20
                    // and 23 stored, indexes 20, 21 and 22 are deleted. A failed delete is skipped
                    // so trimming continues; a limit of zero or less disables trimming.
                    for (int i = countOfKeepMessages; i < allMessages.Count; i++)
                    {
                        try
                        {
                            Delete(allMessages[i]);
                        }
                        catch { }
                    }
                }
            }
            // Raised after trimming on the calling thread, a thread-pool thread when reached
            // through SaveAsync; it fires even if the new item was itself trimmed for an older
            // ServerDateReceived.
            OnNewEntry?.Invoke(item);
        }

        static public void Delete(PushMessage item)
        {
            MarcelloDatabase.Instance.DeleteItem<PushMessage>(item);
        }
    }
}
