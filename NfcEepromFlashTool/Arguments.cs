/*
 * Holds the reader type and reader id taken from the command line.
 */
using System;

namespace NfcEepromFlashTool
{
    public class Arguments
    {
        public String reader { get; set; }
        public String id { get; set; }
    }
}
