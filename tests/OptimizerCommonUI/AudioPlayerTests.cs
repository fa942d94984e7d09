/*
 * Checks that the audio player factory hands out an XProtectAudioPlayer that keeps its assigned
 * speaker and whose ConnectionState goes to 1 on Connect and back to 0 on Close.
 */
using System;
using Telvonex.OptimizerCommon.Util.AudioPlayerService;
using VideoOS.Platform;
using Xunit;

namespace Telvonex.Tests.OptimizerCommonUI
{
    public class AudioPlayerTests
    {
        [Fact]
        public void FactoryGivesTheNewPlayerOnA2023R3OrLaterClientAndItDrivesTheClientsPlayer()
        {
            var player = AudioPlayerFactory.Create();
            // The speaker FQID is built locally with a fresh object id, and this test makes no
            // site login.
            var speaker = new FQID(new ServerId("XPCO", "127.0.0.1", 80, Guid.NewGuid()), Guid.Empty, Guid.NewGuid(), FolderType.No, Kind.Speaker);

            Assert.IsType<XProtectAudioPlayer>(player);
            player.SpeakerFQID = speaker;
            player.Connect();
            Assert.Equal(1, player.ConnectionState);
            Assert.Same(speaker, player.SpeakerFQID);
            player.Close();
            Assert.Equal(0, player.ConnectionState);
        }
    }
}
