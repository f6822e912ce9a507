/*
 * Checks two push-related pieces against a temporary data folder. The push message repository is
 * expected to keep only the newest 20 messages, newest first, and to give an empty title a fixed
 * fallback. The platform tag in the essential settings is expected to be empty until an account id
 * and user name are set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    public class PushTests
    {
        public PushTests()
        {
            UseDataFolder(TempDir("PushTests"));
        }

        [Fact]
        public async Task Repository_keeps_the_newest_20_and_names_untitled_CloudMatic()
        {
            var start = new DateTime(2024, 5, 1, 8, 0, 0);
            // Message i is received i minutes after start, so message 20 is the newest and message
            // 0 the oldest; only message 20 has an empty title.
            for (int i = 0; i < 21; i++)
            {
                Assert.True(await PushMessageRepository.SaveAsync(new PushMessage
                {
                    ID = Guid.NewGuid(),
                    EventTitle = i == 20 ? "" : "Nachricht " + i,
                    Message = "Text " + i,
                    ServerDateReceived = start.AddMinutes(i)
                }));
            }

            var all = await PushMessageRepository.GetAllAsync();
            Assert.Equal(20, all.Count);
            // Index 0 is message 20 with its fallback title, so the list is newest first; the last
            // entry is message 1 because the 21st save pushed out message 0.
            Assert.Equal("CloudMatic", all[0].EventTitle);
            Assert.Equal("Text 1", all.Last().Message);
            Assert.DoesNotContain(all, x => x.Message == "Text 0");
        }

        [Fact]
        public void PlatformSpecificTag_needs_push_data_and_carries_the_GCM_prefix()
        {
            EssentialSettings.CloudMaticId = 0;
            EssentialSettings.CloudMaticUsername = "";
            EssentialSettings.DeviceUniqueTag = "";
            Assert.Equal("", EssentialSettings.PlatformSpecificTag);

            EssentialSettings.CloudMaticId = 1001;
            EssentialSettings.CloudMaticUsername = "anna";
            // With no stored device tag, reading the tag creates one: an upper-case GUID after the
            // prefix.
            var created = EssentialSettings.PlatformSpecificTag;
            Assert.StartsWith("GCM-", created);
            Assert.True(Guid.TryParse(created.Substring(4), out _));
            Assert.Equal(created.ToUpperInvariant(), created);

            EssentialSettings.DeviceUniqueTag = "ABCDEF-1234";
            Assert.Equal("GCM-ABCDEF-1234", EssentialSettings.PlatformSpecificTag);

            // A stored tag that already starts with the prefix is returned as is, not prefixed
            // twice.
            EssentialSettings.DeviceUniqueTag = "GCM-ABCDEF-1234";
            Assert.Equal("GCM-ABCDEF-1234", EssentialSettings.PlatformSpecificTag);
        }
    }
}
