using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;

namespace IdJinlun.Tests
{
    /// <summary>
    /// Runs ReadCardId in a domain whose base directory ends with a separator, as a program's own
    /// domain does. The domain that xunit makes for the tests lacks it under Mono.
    /// </summary>
    public class Reader : MarshalByRefObject
    {
        public string ReadCardId(string port, out Hashtable ht)
        {
            return new IDInterfaceInvoke().ReadCardId(port, out ht);
        }
    }

    public class IDInterfaceInvokeTests
    {
        // The folder of the tests and of libtermb.so, where ReadCardId looks for the photo.
        private static readonly string BaseDir = Path.GetDirectoryName(typeof(Reader).Assembly.Location) + Path.DirectorySeparatorChar;

        private static readonly Reader reader = (Reader)AppDomain.CreateDomain("reader", null, new AppDomainSetup { ApplicationBase = BaseDir })
            .CreateInstanceAndUnwrap(typeof(Reader).Assembly.FullName, typeof(Reader).FullName);

        /// <summary>
        /// Lays a card on the stand-in reader: its record holds the fields name, sex, nation,
        /// birthday, address, ID number, issuing office, start date and end date in GB2312, each
        /// padded to its width, cut to length bytes.
        /// </summary>
        private static void LayCard(string[] fields, byte[] photo, int length = 192)
        {
            int[] widths = { 31, 3, 10, 9, 71, 19, 31, 9, 9 };
            byte[] record = new byte[192];
            int offset = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                byte[] field = Encoding.GetEncoding("gb2312").GetBytes(fields[i]);
                Array.Copy(field, 0, record, offset, field.Length);
                offset += widths[i];
            }
            string card = Path.Combine(Path.GetTempPath(), "card-" + Guid.NewGuid());
            Directory.CreateDirectory(card);
            Array.Resize(ref record, length);
            File.WriteAllBytes(Path.Combine(card, "base.bin"), record);
            if (photo != null)
            {
                File.WriteAllBytes(Path.Combine(card, "photo.bmp"), photo);
            }
            Environment.SetEnvironmentVariable("TERMB_CARD", card);
        }

        private static readonly string[] Male = { "张三", "男", "汉", "19900101", "北京市东城区示例路1号", "110101199001011234", "北京市公安局", "20100101", "20300101" };

        [Fact]
        public void ReadsEveryFieldOfTheCardThroughUsbPort()
        {
            byte[] photo = { 0x42, 0x4D, 1, 2, 3 };
            LayCard(Male, photo);
            Hashtable ht;

            Assert.Equal("Success", reader.ReadCardId("USB1", out ht));

            Assert.Equal("张三", ht["Name"]);
            Assert.Equal((short)1, ht["Sex"]);
            Assert.Equal("110101199001011234", ht["CertNo"]);
            Assert.Equal(new DateTime(1990, 1, 1), ht["Birthday"]);
            Assert.Equal("北京市东城区示例路1号", ht["Address"]);
            Assert.Equal(photo, ht["Photo"]);
            Assert.False(File.Exists(BaseDir + "photo.bmp"));
        }

        [Fact]
        public void FemaleHolderWithoutPhotoThroughComPortGivesSexZeroAndNoPhoto()
        {
            LayCard(new[] { "李四", "女", "汉", "19851231", "上海市", "310101198512311234" }, null);
            Hashtable ht;

            reader.ReadCardId("com1", out ht);

            Assert.Equal((short)0, ht["Sex"]);
            Assert.Equal(new DateTime(1985, 12, 31), ht["Birthday"]);
            Assert.Null(ht["Photo"]);
        }

        [Fact]
        public void EachFailingReaderStepThrowsItsOwnError()
        {
            Hashtable ht;
            LayCard(Male, null);
            Assert.Equal("初始化失败", Assert.Throws<Exception>(() => reader.ReadCardId("COM17", out ht)).Message);

            Environment.SetEnvironmentVariable("TERMB_CARD", Path.Combine(Path.GetTempPath(), "no-card-" + Guid.NewGuid()));
            Assert.Equal("卡认证失败", Assert.Throws<Exception>(() => reader.ReadCardId("COM1", out ht)).Message);

            LayCard(Male, null, 191);
            Assert.Equal("读取身份证的基本信息失败", Assert.Throws<Exception>(() => reader.ReadCardId("COM1", out ht)).Message);

            // A birthday shorter than 8 characters is an error, not today's date.
            LayCard(new[] { "张三", "男", "汉", "1990" }, null);
            Assert.Throws<Exception>(() => reader.ReadCardId("COM1", out ht));
        }

        [Fact]
        public void PhotoUnderIDReaderIsTakenBeforeTheOneInTheBaseDirectory()
        {
            byte[] readerPhoto = { 9, 8, 7 };
            Directory.CreateDirectory(BaseDir + "IDReader/IdJinlun");
            File.WriteAllBytes(BaseDir + "IDReader/IdJinlun/photo.bmp", readerPhoto);
            LayCard(Male, new byte[] { 1, 2, 3 });
            Hashtable ht;

            reader.ReadCardId("USB16", out ht);
            File.Delete(BaseDir + "photo.bmp");

            Assert.Equal(readerPhoto, ht["Photo"]);
            Assert.False(File.Exists(BaseDir + "IDReader/IdJinlun/photo.bmp"));
        }
    }
}
