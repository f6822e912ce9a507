using System;
using System.Threading.Tasks;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;
using MarcelloDB.Attributes;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A push message as the push server delivered it. The ID is the server's message id, so a
    /// message fetched twice is stored once.
    /// </summary>
    public class PushMessage : IMarcelloDbEntity
    {
        [ID] public Guid ID { get; set; }
        public string EventTitle { get; set; }
        public string Message { get; set; }
        public DateTime ServerDateReceived { get; set; }

        /// <summary>
        /// Fetches the messages the server kept for this device while it was not listening and
        /// stores them oldest first, so the repository's keep-the-newest rule drops the oldest.
        /// Without push data, with push switched off or before the device has a tag there is
        /// nothing to fetch.
        /// </summary>
        public static async Task GetAndStoreMissedPushMessagesFromServer()
        {
            if (!EssentialSettings.PushDataAvailable || !EssentialSettings.PushMessagesActivated)
                return;

            var tag = EssentialSettings.DeviceUniqueTag;
            if (string.IsNullOrWhiteSpace(tag))
                return;

            var messages = await EasyPushServerApi.GetMissedPushMessagesAsync(tag,
                EssentialSettings.CloudMaticId,
                EssentialSettings.CloudMaticUsername,
                EssentialSettings.CloudMaticPassword);

            foreach (var message in messages)
            {
                await PushMessageRepository.SaveAsync(message);
            }
        }
    }
}
