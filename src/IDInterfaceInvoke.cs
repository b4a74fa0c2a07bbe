/*
 * Reads an identity card through the Comm.IJinlun reader calls and returns its fields in a
 * Hashtable. ReadCardId opens the port, authenticates, then reads a 192-byte base record; each
 * step must return 1, and on failure the connection is closed and an exception thrown. If a
 * photo.bmp exists in one of two folders under the application base directory, its bytes are
 * loaded and the file deleted. The private static getters each copy one fixed byte slice of the
 * record and decode it as GB2312, and the slices run back to back from offset 0 to 191.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using log4net;

namespace IdJinlun
{
    public class IDInterfaceInvoke
    {
        /// <summary>
        /// Used only to log the photo path that was resolved, which is empty when no bitmap was
        /// found.
        /// </summary>
        private ILog u_log = LogManager.GetLogger(typeof(IDInterfaceInvoke));
        /// <summary>
        /// On success, sets ht with keys Name, Sex (short), CertNo, Birthday (DateTime), Address
        /// and Photo (byte array, or null when no bitmap was found), then returns "Success". Any
        /// failure is thrown instead, and ht is not assigned.
        /// </summary>
        public String ReadCardId(string port, out Hashtable ht)
        {
            Comm.Idport idport = new Comm.Idport();
            // Turns the caller's port string into the number that InitComm expects.
            int portNumber = idport.ModeByHardface(Comm.ShengTypes.JD100, port);
            try
            {
                Hashtable tb = new Hashtable();
                // Sized to the full record layout: the last field parsed by GetEndDate ends at
                // index 191.
                byte[] data = new byte[192];
                int ret;
                // InitComm, Authenticate and ReadBaseMsg run in this order, each reporting success
                // as 1.
                ret = Comm.IJinlun.InitComm(portNumber);
                if (ret != 1)
                {
                    Comm.IJinlun.CloseComm();
                    throw new Exception("初始化失败");
                }
                ret = Comm.IJinlun.Authenticate();
                if (ret != 1)
                {
                    Comm.IJinlun.CloseComm();
                    throw new Exception("卡认证失败");
                }
                int data_len = 0;
                ret = Comm.IJinlun.ReadBaseMsg(data,ref data_len);
                if (ret != 1)
                {
                    Comm.IJinlun.CloseComm();
                    throw new Exception("读取身份证的基本信息失败");
                }

                byte[] imageData = null;
                string photoPath = string.Empty;
                // The IDReader//IdJinlun subfolder is checked before the base directory itself; if
                // neither holds photo.bmp, photoPath stays empty.
                if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "IDReader//IdJinlun//photo.bmp"))
                {
                    photoPath = System.AppDomain.CurrentDomain.BaseDirectory + "IDReader//IdJinlun//photo.bmp";
                }
                else if (File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "photo.bmp"))
                {
                    photoPath = System.AppDomain.CurrentDomain.BaseDirectory + "photo.bmp";
                }
               u_log.Info("路径为："+photoPath);
                if (!String.IsNullOrEmpty(photoPath))
                {
                    imageData = File.ReadAllBytes(photoPath);
                    // Deleted after reading, so a later call that finds no new file yields a null
                    // Photo rather than this image.
                    File.Delete(photoPath);
                }

                short sex;
                // Only a trimmed value equal to "男" gives 1; any other text, including an empty
                // field, gives 0.
                if (GetSex(data).Trim() == "男")
                {
                    sex = 1;
                }
                else
                {
                    sex = 0;
                }
                // Example: bytes "19900215" become "1990-02-15" through ConvertDate mode 1, then
                // "1990-02-15 00:00:00", which parses to midnight on that date. A birthday shorter
                // than 8 characters makes ConvertDate return "", and ParseExact then throws
                // FormatException, which the catch below turns into a plain Exception.
                DateTime Birthday = DateTime.ParseExact(ConvertDate(GetPeopleBirthday(data), 1) + " 00:00:00", "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                tb.Add("Name", GetName(data).Trim());
                tb.Add("Sex", sex);
                tb.Add("CertNo", GetPeopleIDCode(data).Trim());
                tb.Add("Birthday", Birthday);
                tb.Add("Address", GetPeopleAddress(data).Trim());
                tb.Add("Photo", imageData);
                ht = tb;
                // Closes the port on the success path before returning; the failure paths close it
                // in the catch.
                Comm.IJinlun.CloseComm();
                return "Success";
            }
            catch (Exception e)
            {
                // Also reached by the three checks above, which have already called CloseComm
                // before throwing, so in those cases it is called twice. Only the message is
                // carried into the new exception, not the original type or stack trace.
                Comm.IJinlun.CloseComm();
                throw new Exception(e.Message);
            }

        }
        /// <summary>
        /// Reads the first 8 characters as yyyyMMdd. Mode 1 joins them with dashes, so "20200101"
        /// gives "2020-01-01". Mode 2 uses dots, giving "2020.01.01", and returns "长期" unchanged.
        /// Any other mode, or input under 8 characters that is not "长期", yields "".
        /// </summary>
        private string ConvertDate(string str, int mode)//1开始日期,2结束日期
        {
            if (1 == mode)
            {
                if (str.Length >= 8)
                {
                    string year = str.Substring(0, 4);
                    string month = str.Substring(4, 2);
                    string day = str.Substring(6, 2);
                    return string.Format("{0}-{1}-{2}", year, month, day);
                }
            }
            else if (2 == mode)
            {
                if (str.Equals("长期"))
                {
                    return "长期";
                }
                else if (str.Length >= 8)
                {
                    string year = str.Substring(0, 4);
                    string month = str.Substring(4, 2);
                    string day = str.Substring(6, 2);
                    return string.Format("{0}.{1}.{2}", year, month, day);
                }
            }
            return "";
        }

        #region 解析返回信息
        /// <summary>
        /// 获取姓名信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>姓名</returns>
        private static string GetName(byte[] mesge)
        {
            // Bytes 0 to 30. Unlike the other getters, this one trims NUL characters from both
            // ends.
            byte[] name = new byte[31];
            for (int i = 0; i < 31; i++)
            {
                name[i] = mesge[0 + i];
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            // GetCharCount sizes the char array exactly for the 31 bytes. NUL padding bytes decode
            // to '\0' characters, which the trim removes.
            char[] str = new char[coding.GetCharCount(name, 0, 31)];
            coding.GetChars(name, 0, 31, str, 0);
            string str2 = new string(str);
            return str2.Trim('\0');
        }
        /// <summary>
        /// 获取性别信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>性别</returns>
        private static string GetSex(byte[] mesge)
        {
            // Bytes 31 to 33, decoded with the same GB2312 pattern as the name.
            byte[] Sex = new byte[3];
            int i = 0;
            for (int j = 31; j < 34; j++)
            {

                Sex[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(Sex, 0, 3)];
            coding.GetChars(Sex, 0, 3, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取民族信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>民族</returns>
        private static string GetPeopleNation(byte[] mesge)
        {
            // Bytes 34 to 43.
            byte[] Nation = new byte[10];
            int i = 0;
            for (int j = 34; j < 44; j++)
            {
                Nation[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(Nation, 0, 10)];
            coding.GetChars(Nation, 0, 10, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取生日信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>生日</returns>
        private static string GetPeopleBirthday(byte[] mesge)
        {
            // Bytes 44 to 52. ConvertDate uses only the first 8 characters of the decoded text.
            byte[] Birthday = new byte[9];
            int i = 0;
            for (int j = 44; j < 53; j++)
            {

                Birthday[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(Birthday, 0, 9)];
            coding.GetChars(Birthday, 0, 9, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取地址信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>地址</returns>
        private static string GetPeopleAddress(byte[] mesge)
        {
            // Bytes 53 to 123, 71 bytes, the longest slice in the record.
            byte[] Address = new byte[71];
            int i = 0;
            for (int j = 53; j < 124; j++)
            {
                Address[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(Address, 0, 71)];
            coding.GetChars(Address, 0, 71, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取身份证号信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>身份证号</returns>
        private static string GetPeopleIDCode(byte[] mesge)
        {
            // Bytes 124 to 142. ReadCardId trims the decoded value before storing it as CertNo.
            byte[] IDCode = new byte[19];
            int i = 0;
            for (int j = 124; j < 143; j++)
            {
                IDCode[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(IDCode, 0, 19)];
            coding.GetChars(IDCode, 0, 19, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取证件机关信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>证件机关</returns>
        private static string GetDepartment(byte[] mesge)
        {
            // Bytes 143 to 173.
            byte[] Department = new byte[31];
            int i = 0;
            for (int j = 143; j < 174; j++)
            {
                Department[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(Department, 0, 31)];
            coding.GetChars(Department, 0, 31, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取证件起始日期信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>证件起始日期</returns>
        private static string GetStartDate(byte[] mesge)
        {
            // Bytes 174 to 182, in the same 9-byte form as the birthday.
            byte[] StartDate = new byte[9];
            int i = 0;
            for (int j = 174; j < 183; j++)
            {
                StartDate[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(StartDate, 0, 9)];
            coding.GetChars(StartDate, 0, 9, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        /// <summary>
        /// 获取证件截止日期信息
        /// </summary>
        /// <param name="mesge">解码串</param>
        /// <returns>证件截止日期</returns>
        private static string GetEndDate(byte[] mesge)
        {
            // Bytes 183 to 191, ending at the last index of the 192-byte buffer. A longer slice
            // would run past the array and throw IndexOutOfRangeException.
            byte[] EndDate = new byte[9];
            int i = 0;
            for (int j = 183; j < 192; j++)
            {
                EndDate[i] = mesge[j];
                i++;
            }
            Encoding coding = Encoding.GetEncoding("gb2312");
            char[] str = new char[coding.GetCharCount(EndDate, 0, 9)];
            coding.GetChars(EndDate, 0, 9, str, 0);
            string str2 = new string(str);
            return str2.TrimEnd('\0');
        }
        #endregion

    }
}
