/*
 * Keeps plain key=value settings in one text file under the user's roaming AppData, which the
 * static constructor creates empty if absent. Every read parses the whole file again.
 * WriteConfigFile merges the given values with the file's current contents before rewriting it, so
 * no in-memory copy is kept.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace lansaTor.Common.Utils
{
    public class ConfigFileUtil
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ConfigFileUtil));

        private static string filePath;
        static ConfigFileUtil()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The config file sits under the logs folder in roaming AppData. The folder is created
            // here too, since the test login reads the file before the log config creates it.
            filePath = appDataPath + "\\lansaTor\\logs\\lansaTorConfig.txt";
            if (!File.Exists(filePath))
            {
                Directory.CreateDirectory(appDataPath + "\\lansaTor\\logs");
                // File.Create returns an open stream; closing it at once leaves an empty file that
                // later reads and writes can open.
                File.Create(filePath).Close();
            }
        }

        public static Dictionary<string, string> ReadConfigFile()
        {
            Dictionary<string, string> configValues = new Dictionary<string, string>();

            try
            {
                // The only call here that can throw is this read, so a failure is logged and
                // yields an empty dictionary.
                string[] lines = File.ReadAllLines(filePath);

                foreach (string line in lines)
                {
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        string[] parts = line.Split('=');
                        // Only lines with exactly one '=' are kept, trimmed on both sides: " a = b
                        // " gives key a and value b, while "a=b=c" or a line without '=' is
                        // skipped. A repeated key keeps its last value.
                        if (parts.Length == 2)
                        {
                            string key = parts[0].Trim();
                            string value = parts[1].Trim();
                            configValues[key] = value;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                _log.Error("Error reading config file: " + ex.Message, ex);
            }
            return configValues;
        }


        // 根据key获取配置文件中的value值
        public static string GetValueByKey(string key)
        {
            string value = null; ;
            try
            {
                Dictionary<string, string> configValues = ReadConfigFile();
                // Returns null when the key is absent or reading fails; key matching is
                // case-sensitive.
                if (configValues.ContainsKey(key))
                {
                    value = configValues[key];
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error getting value from config file: " + ex.Message, ex);
            }

            return value;
        }

        public static void WriteConfigFile(Dictionary<string, string> configValues)
        {
            try
            {
                List<string> resultLines = new List<string>();

                // File keys not being changed are written first, in file order, followed by every
                // given pair. For example, a file with a=1 and b=2 written with {b: 3} becomes a=1
                // then b=3, so changed keys move to the end.
                Dictionary<string, string> tmpConfigValues = ReadConfigFile();
                foreach (var config in tmpConfigValues)
                {
                    var key = config.Key;
                    var value = config.Value;
                    if (!configValues.ContainsKey(key))
                    {
                        var line = key + "=" + value;
                        resultLines.Add(line);
                        _log.Debug($"将本次修改不包含的内容重新保存一遍: {key} = {value}");
                    }
                }
                foreach (var config in configValues) {
                    var key = config.Key;
                    var value = config.Value;

                    var line = key + "=" + value;
                    resultLines.Add(line);
                    _log.Debug($"保存本次修改的内容: {key} = {value}");
                }

                // The whole file is replaced in one call, and an error here is logged, not
                // rethrown.
                File.WriteAllLines(filePath, resultLines);
            }
            catch (Exception ex)
            {
                _log.Error("Error writing config file: " + ex.Message, ex);
            }
        }
    }
}
