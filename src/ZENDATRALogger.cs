using System;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// Writes the plugin's debug log, a plain text file in the plugin folder
    /// </summary>
    public class ZENDATRALogger
    {
        private readonly bool _debug;

        public ZENDATRALogger(bool debug)
        {
            _debug = debug;
        }

        /// <summary>
        /// Gets the path of the log file
        /// </summary>
        public string GetLogFilePath()
        {
            return EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/MelveVo.PrintShippingLabels/debug.log");
        }

        /// <summary>
        /// Writes a time-stamped line while debug is on
        /// </summary>
        public async Task LogMessageAsync(string message)
        {
            if (_debug)
            {
                await File.AppendAllTextAsync(GetLogFilePath(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Gets the bytes of the log file, or null when there is no log
        /// </summary>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            var path = GetLogFilePath();
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
        }

        /// <summary>
        /// Empties the log
        /// </summary>
        public void ClearLogFile()
        {
            File.Delete(GetLogFilePath());
        }
    }
}
