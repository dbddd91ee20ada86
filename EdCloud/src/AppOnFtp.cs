/*
 * Names the three applications that own update and upload folders on FTP.
 */
using System;
using System.ComponentModel;

namespace EdCloud
{
    [Obsolete("merge app tag")]
    public enum AppOnFtp
    {
        [Description("ИПО СМДО")] _0_SMDO,
        [Description("ИПО АИС")] _1_VAIS,
        [Description("ИПО СО")] _2_SOBR
    }
}
