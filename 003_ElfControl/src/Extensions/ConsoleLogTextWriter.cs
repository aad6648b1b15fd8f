using System.IO;
using System.Text;
using ElfControl.Data;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util.Extensions;

namespace ElfControl.Extensions
{
    /// <summary>
    /// Console output goes to the log and to the debug log screen (WriteLineEvent), one line at a time.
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
                    this.GetEvent<WriteLineEvent>().Publish(text);
                }
                else _line.Append(value);
            }
        }
    }
}
