// Stand-in for DirectShowLib (DsDevice, MediaSubType): only the members that parts 004 and 002 call.
// Plain: it names capture devices and subtypes, and enumerates none.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public string Name { get; set; }
        public IMoniker Mon { get; set; }
    }

    public static class MediaSubType
    {
        public static readonly Guid YUY2 = new Guid("32595559-0000-0010-8000-00AA00389B71");
    }
}
