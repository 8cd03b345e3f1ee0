/*
 * Checks that the built clock executable embeds its tray icon as a WPF resource. It loads the
 * assembly named in the test assembly's metadata, finds the icon in the compiled resource table
 * and checks the ICO header.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace WpfAnalogClock.Tests
{
    public class CResourceTests
    {
        /*
         * Function            : TrayIconIsBuiltAsResource
         *
         * Description         :  SetUpSysTrayIcon loads pack://application:,,,/WpfClock.ico at
         *                        every start; the compiler does not check that it is there.
         */
        [Fact]
        public void TrayIconIsBuiltAsResource()
        {
            // Single throws if the ClockExe metadata entry is missing or appears more than once.
            string strExe = typeof(CResourceTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "ClockExe").Value;
            Assembly asmClock = Assembly.LoadFrom(strExe);

            // WPF stores pack-URI resources in this manifest stream with lowercased keys, which is
            // why the lookup uses wpfclock.ico.
            using (Stream stmResources = asmClock.GetManifestResourceStream("WpfAnalogClock.g.resources"))
            using (var rdrResources = new ResourceReader(stmResources))
            {
                var entry = rdrResources.Cast<System.Collections.DictionaryEntry>()
                    .Single(e => (string)e.Key == "wpfclock.ico");
                var msIcon = new MemoryStream();
                ((Stream)entry.Value).CopyTo(msIcon);
                byte[] abIcon = msIcon.ToArray();

                // An ICO file starts with a reserved zero word and then type 1, both
                // little-endian.
                Assert.Equal(new byte[] { 0, 0, 1, 0 }, abIcon.Take(4).ToArray());
                // Bytes 4 and 5 hold the image count, so the file must contain at least one image.
                Assert.True(BitConverter.ToUInt16(abIcon, 4) >= 1);
            }
        }
    }
}
