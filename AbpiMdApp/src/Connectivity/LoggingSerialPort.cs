/*
 * Subclass of SerialPort whose ReadLine and WriteLine pass each line, with writes prefixed
 * "WRITE:", to Log, whose body is empty. Both hide rather than override, so calls through a
 * SerialPort reference skip Log.
 */
using System.IO.Ports;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;
using System.Xml.XPath;

namespace AbpiMdApp.Connectivity
{
    class LoggingSerialPort : SerialPort
    {
        public LoggingSerialPort(string portName, int baudRate) : base(portName, baudRate)
        {
        }

        public void Log(string Line)
        {
        }

        public new string ReadLine()
        {
            var result = base.ReadLine();
            Log(result);
            return result;
        }

        public new void WriteLine(string Line)
        {
            Log("WRITE:" + Line);
            base.WriteLine(Line);
        }
    }
}
