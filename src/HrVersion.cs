/*
 * Lists the versions a prerequisite can require, in ascending order, each with Description display
 * text.
 */
using System.ComponentModel;

namespace Hr
{    
    public enum HrVersion
    {
        [Description("Netsis Personel 5.0")]
        Hr50,

        [Description("Netsis Personel 7.0")]
        Hr70,

        [Description("Netsis Personel 8.0")]
        Hr80,

        [Description("Netsis Personel 9.0")]
        Hr90,
    }
}
