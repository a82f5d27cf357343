using System;
using System.Runtime.InteropServices;
using KBpBanelBD;
using Xunit;

namespace KBpBanelBD.Tests
{
    public class KBpBanelTests
    {
        [Fact]
        public void CallBeforeSetAppserverIsReportedAsComException()
        {
            Assert.Throws<COMException>(() => new KBpBanel().BuscarFechaServidor());
        }
    }
}
