/*
 * Tests drive a coding chain built from the BER library's nodes (a PN9 source feeding CRC or
 * convolutional coding) and compare the decoder or checker output against the PN9 reference bits.
 * Shared helpers build a PN9 block source, a configured DCH engine and a flat array of consecutive
 * uplink frames. The DCH tests call Synchronization, then ResetErrorCounter, then Measurement, and
 * check the counts that follow.
 */
using System;
using System.Linq;
using Agilent.BasebandStudio.N5103.BER;
using Agilent.BasebandStudio.N5103.BER.Engine;
using BerHost;
using Xunit;

namespace Ber.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// 0x1FFFF is 131071. It sets both the soft-symbol magnitude fed to the Viterbi decoder and
        /// the engine's Scale.
        /// </summary>
        private const int IqScale = 0x1FFFF;

        private static BlockDataGen Pn9Blocks(int blockSize)
        {
            BlockDataGen data = new BlockDataGen(Uplink.Pn9());
            data.BlockSize = blockSize;
            return data;
        }

        /// <summary>
        /// All settings are assigned before Apply, so Apply sees the final channel, scale and
        /// measurement choice.
        /// </summary>
        private static DchBerEngine BlerEngine(DpdchSetting setting, int targetCh)
        {
            DchBerEngine engine = new DchBerEngine();
            engine.DpdchSetting = setting;
            engine.Scale = IqScale;
            engine.TargetCh = targetCh;
            engine.TargetMeas = 0;
            engine.Apply();
            engine.ResetErrorCounter(int.MaxValue);
            return engine;
        }

        private static int[] Frames(Uplink uplink, int nFrames)
        {
            // Each call to NextFrame advances the uplink's state, so frames come out in order and
            // are flattened into one array. Calling this and discarding the result skips frames.
            return Enumerable.Range(0, nFrames).SelectMany(f => uplink.NextFrame()).ToArray();
        }

        [Fact]
        public void ViterbiDecoderCorrectsScatteredSymbolErrors()
        {
            ChannelCoding coder = new ChannelCoding(260, 1, ChannelCodingTypeEnum.CONV, ChannelCodingRateEnum.RATE3);
            coder.ConnectSourceNode(new CoderNode(Pn9Blocks(260)));
            object[] coded = coder.GetBlockData(0);
            // Bit 0 maps to +131071 and bit 1 to -131071. Symbols whose index mod 17 is 5 (indices
            // 5, 22, 39 and so on) get their sign inverted to inject spread-out errors.
            object[] soft = coded.Select((b, i) => (object)(((int)b == 0 ? IqScale : -IqScale) * (i % 17 == 5 ? -1 : 1))).ToArray();

            object[] decoded = new ViterbiDecoder3gppRate3(IqScale).Decode(soft);

            // The decoded objects are joined as text and must equal the first 260 characters of
            // the PN9 sequence.
            Assert.Equal(Uplink.Pn9().ToString().Substring(0, 260), string.Concat(decoded));
        }

        [Fact]
        public void CrcCheckFlagsABlockWithAFlippedBit()
        {
            CrcAttach crc = new CrcAttach(CRCSizeEnum.CRC_16, 244);
            crc.ConnectSourceNode(new CoderNode(Pn9Blocks(244)));
            object[] block = crc.GetBlockData(0);
            BlockDataGen received = new BlockDataGen(block);
            received.BlockSize = block.Length;
            CrcCheck check = new CrcCheck(CRCSizeEnum.CRC_16, 244);
            check.ConnectSourceNode(new CoderNode(received));

            // The entry after the 244 data bits is read as the CRC result: 0 before the
            // corruption, 1 after it.
            Assert.Equal(0, check.GetBlockData(0)[244]);
            // Flips bit 100 between 0 and 1, and SetSourceData then feeds the altered block to the
            // checker.
            block[100] = 1 - (int)block[100];
            received.SetSourceData(block);
            Assert.Equal(1, check.GetBlockData(0)[244]);
        }

        [Fact]
        public void PuncturedRateMatchingDecodes()
        {
            // slot format 1 carries 300 bits a frame, fewer than the 492 coded bits of RMC 12.2
            DpdchSetting punctured = new DpdchSetting(new SlotFormat(1), new BerController().Dpdch_Rmc12_2Setup().TrchSetting);
            Uplink uplink = new Uplink(Uplink.Rmc12_2Coder(punctured), 0);
            DchBerEngine engine = BlerEngine(punctured, 0);

            Assert.True(engine.Synchronization(Frames(uplink, 8)));
            engine.ResetErrorCounter(int.MaxValue);
            engine.Measurement(Frames(uplink, 8));
            Assert.Equal(6, engine.GetErrorCounter().NumberOfData); // the 4 frames after the sync and these 8
            Assert.Equal(0, engine.GetErrorCounter().NumberOfError);
        }

        [Fact]
        public void DchSyncAtTheLastCandidateFrameKeepsMeasuring()
        {
            DpdchSetting rmc = new BerController().Dpdch_Rmc12_2Setup();
            Uplink uplink = new Uplink(Uplink.Rmc12_2Coder(rmc), 0);
            DchBerEngine engine = BlerEngine(rmc, 1);
            // Discards three frames, so the synchronization buffer does not start at the beginning
            // of the stream.
            Frames(uplink, 3);

            // 5 frames, the 40 ms TTI starting at the second one
            Assert.True(engine.Synchronization(Frames(uplink, 5)));
            engine.ResetErrorCounter(int.MaxValue);
            engine.Measurement(Frames(uplink, 8));
            // Eight 10 ms frames hold two 40 ms TTIs, giving a data count of 2.
            Assert.Equal(2, engine.GetErrorCounter().NumberOfData);
            Assert.Equal(0, engine.GetErrorCounter().NumberOfError);
        }

        [Fact]
        public void Pn9SyncAcceptsPn9AndRefusesOtherData()
        {
            ErrorCounter counter = new ErrorCounter();
            BerPn9 checker = new BerPn9();
            checker.SyncThreshold = 0.3;
            BlockDataGen pn9 = Pn9Blocks(600);

            Assert.True(checker.SyncPn9(pn9.GetBlockData(0), counter));
            // Scoring the same PN9 block that was just synchronized on must add no errors.
            checker.UpdateBerResult(pn9.GetBlockData(0), counter);
            Assert.Equal(0, counter.NumberOfError);

            // A 0,1,0,1 pattern 600 bits long is not PN9, so synchronization must fail at the 0.3
            // threshold.
            object[] alternating = Enumerable.Range(0, 600).Select(i => (object)(i % 2)).ToArray();
            Assert.False(checker.SyncPn9(alternating, counter));
        }
    }
}
