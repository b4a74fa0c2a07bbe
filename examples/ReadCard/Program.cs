using System;
using System.Collections;
using IdJinlun;

namespace ReadCard
{
    /// <summary>
    /// Reads the card on the reader at the port named by the first argument, for example USB1,
    /// and prints its fields.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Shows the library's own log lines on the console.
            log4net.Config.BasicConfigurator.Configure();
            try
            {
                Hashtable ht;
                Console.WriteLine(new IDInterfaceInvoke().ReadCardId(args[0], out ht));
                foreach (string key in new[] { "Name", "Sex", "CertNo", "Birthday", "Address" })
                {
                    Console.WriteLine(key + ": " + ht[key]);
                }
                byte[] photo = (byte[])ht["Photo"];
                Console.WriteLine("Photo: " + (photo == null ? "none" : photo.Length + " bytes"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
