using System.IO;
using System.Text;
using GalvaTro.Util.Extensions;

namespace ElfControl.Extensions
{
    /// <summary>
    /// Console output goes to the log, one line per log entry.
    /// </summary>
    public class ConsoleLogTextWriter : TextWriter
    {
        private readonly StringBuilder _line = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (_line)
            {
                if (value == '\n')
                {
                    var text = _line.ToString().TrimEnd('\r');
                    _line.Clear();
                    this.LogDebug(text);
                }
                else _line.Append(value);
            }
        }
    }
}
