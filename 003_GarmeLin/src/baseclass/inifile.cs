/*
 * Caches key=value settings from INI-style files in memory and serves lookups by file, section and
 * key. Each cached entry is keyed by getiniid, which joins a DES.of_Md5 value of the file path,
 * the lowercased section and the lowercased key, so several files can share one dictionary.
 * GetStringValue and GetInt call of_CheckFile first. It loads the file on first use and reloads it
 * when its last-write time changes, checking at most once per 60 seconds. LoadFromFile overwrites
 * the entries it reads and removes entries for the same file that no longer appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace baseclass
{
    public static class inifile
    {
        public static string ConfigIni = AppDomain.CurrentDomain.BaseDirectory + @"config\syspara.ini";
        public static string ErrSaveStr = string.Empty;
        /// <summary>
        /// Both maps are keyed by the path's DES.of_Md5 value: IniLoadTime holds the UTC time of
        /// the last load or check, and IniFileLoadTime holds the file's local last-write time when
        /// it was loaded.
        /// </summary>
        private static SafeDictionary<string, DateTime> IniLoadTime = new SafeDictionary<string, DateTime>();
        private static SafeDictionary<string, DateTime> IniFileLoadTime= new SafeDictionary < string, DateTime > ();
        
        private static SafeDictionary<string, string> IniKeyValue = new SafeDictionary<string, string>();
        private static SafeDictionary<string, string> IniMemo = new SafeDictionary<string, string>();
        /// <summary>
        /// Returns 0 for a missing file and leaves the cache untouched; otherwise it returns the
        /// count of non-blank lines that do not start with '#'. Lines before the first section
        /// header, lines without '=' and "[]" headers store nothing. Example: under "[DB]", the
        /// line "Port = 8080 # note" stores "8080" for section db and key port.
        /// </summary>
        public static int LoadFromFile(string as_file,string as_memo)
        {
            if (!System.IO.File.Exists(as_file))
            {
                return 0;
            }
            string ls_readLine;
            int li_index;
            int li_rows;
            string ls_sec;
            string ls_key;
            string ls_value;
            string ls_keyIndex;
            int li_md5Length;
            string ls_md5Key = DES.of_Md5(as_file);
             li_md5Length = ls_md5Key.Length;
            IniLoadTime[ls_md5Key] = DateTime.UtcNow; 
            System.IO.FileInfo lfi_File = new FileInfo(as_file);
            DateTime ldt_LastWriteTime = lfi_File.LastWriteTime;
            IniFileLoadTime[ls_md5Key] = ldt_LastWriteTime;    

            li_rows = 0;
            List<string> ly_ThisInifileKeys = new List<string>();
            ls_sec = string.Empty;
         
            foreach(string linLine in System.IO.File.ReadAllLines(as_file,Encoding.UTF8))
            {
                          
            ls_readLine = linLine;
              if (string.IsNullOrEmpty(ls_readLine))
                {
                    continue;
                }
                if (ls_readLine[0] == '#')
                {
                    continue;//这是个备注行

                }
                li_rows++;
                // A '#' anywhere starts a comment, so a value cannot contain '#'.
                li_index = ls_readLine.IndexOf("#");
                if (li_index > -1)
                {
                    ls_readLine = ls_readLine.Substring(0, li_index); //去掉备注
                }
                ls_readLine = ls_readLine.Trim();
                if (GYstring.of_LeftStr(ls_readLine, 1) == "[" && GYstring.of_RightStr(ls_readLine, 1) == "]")
                {
                    //是一个段，记住这个段落，以便赋值
                    if (ls_readLine.Length == 2)
                    {
                        continue;
                    }//这是无效的标题行
                    ls_sec = ls_readLine.Substring(1, ls_readLine.Length - 2);//去掉两个，得到段落
                    continue;

                }
               
                //如果段落为blank，那么跳过这一行
                
                if (!string.IsNullOrEmpty (ls_sec))
                {
                    // Only the first '=' splits the line, so "a=b=c" gives key a and value b=c.
                    if (ls_readLine.Contains ("="))
                    {
                        //是一个赋值语句，检验
                        li_index = ls_readLine.IndexOf("=");
                        ls_key = GYstring.of_LeftStr(ls_readLine, li_index).Trim();
                        ls_value = GYstring.of_MidStr(ls_readLine, li_index+1).Trim();
                        ls_keyIndex = getiniid(ls_md5Key,ls_sec, ls_key);
                        ly_ThisInifileKeys.Add(ls_keyIndex);
                        IniKeyValue[ls_keyIndex] = ls_value;                      
                        continue;
                    }
                }       
            }
            //删除本文件不存在的配置值
            foreach(string linkey in new List<string>(IniKeyValue.Keys))
            {
                if (GYstring.of_LeftStr(linkey, li_md5Length) != ls_md5Key)
                {
                    continue;
                }
                if (!ly_ThisInifileKeys .Contains(linkey))
                {
                    IniKeyValue.Remove(linkey);
                }
            }
            return li_rows;

        }
    
        /// <summary>
        /// An empty section or key returns an empty string rather than defaultValue, and an empty
        /// stored value also falls back to defaultValue.
        /// </summary>
        public static string GetStringValue(string as_iniFile,string section, string key, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(section))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            section =section.ToLower();
            key=key.ToLower();
            string ls_md5Key = DES.of_Md5(as_iniFile);

          
            of_CheckFile(as_iniFile);
             string ls_key = getiniid(ls_md5Key,section, key);
            string ls_value = IniKeyValue[ls_key];
            if (string.IsNullOrEmpty(ls_value))
            {
                ls_value = defaultValue;
            }
            return ls_value;
        }
       
       

      
        /// <summary>
        /// Returns 1 when the cache is current, or else LoadFromFile's row count. A missing file
        /// never gets an IniLoadTime entry, so every lookup for it tries to load it again.
        /// </summary>
        private static int of_CheckFile(string as_file)
        {
            string ls_md5 = DES.of_Md5(as_file);
            //1.判断文件是否已经导入
            if (!IniLoadTime.ContainsKey(ls_md5))
            {
                return LoadFromFile(as_file,"首次加载");
            }
            //2.判断上次载入的时间，如果小于60秒，那么不作载入判断，以便加快速度。这样，读取ini文件就会变得很快。
            DateTime ldt_LastRead = DateTime.UtcNow.AddSeconds(-60);
            DateTime ldt_LastLoadTime = IniLoadTime[ls_md5];
            if (ldt_LastLoadTime > ldt_LastRead)
            {                
                return 1;
            }
            //3、没有记录最后一次写文件的时间，重新载入；写文件的时间已改变，也重新载入。
            if (!IniFileLoadTime.ContainsKey(ls_md5))
            {
                return LoadFromFile(as_file, "INI读取的时间小于于最后一次写文件的时间");
            }
            DateTime  ldt_LastWriteTime=IniFileLoadTime[ls_md5];
              System.IO.FileInfo lfi_File = new FileInfo(as_file);
            DateTime ldt_nowWriteTime=lfi_File.LastWriteTime;
            // Any difference, earlier or later, triggers a reload.
            if (ldt_nowWriteTime != ldt_LastWriteTime)
            {
                return LoadFromFile(as_file,"文件最后写时间,已经被改变了:原时间"+gydate.of_GetDateStr( ldt_LastWriteTime) );
            }
            //4、因为不写文件，但读取了，发现写的时间经过60秒后没变，那么修改最后一次的 读取信息
            IniLoadTime[ls_md5] = DateTime.UtcNow; 
            return 1;

        }
       
        /// <summary>
        /// The default is passed down as text, so a missing key returns it through the parse, and
        /// ai_defaultValue is also the parse fallback.
        /// </summary>
        public static int GetInt(string as_iniFile, string section, string key, int ai_defaultValue)
        {
            string ls_return_value = GetStringValue(  as_iniFile,section, key, ai_defaultValue.ToString());
            if (string.IsNullOrEmpty(ls_return_value))
            {
                return ai_defaultValue;
            }
            ai_defaultValue = GyConvert.of_ToInt32(ls_return_value, ai_defaultValue);
            return ai_defaultValue;
        }
        /// <summary>
        /// Lowercasing the section and key here makes lookups case-insensitive for both; the fixed
        /// separator strings keep the three parts apart.
        /// </summary>
        private static string getiniid(string ls_md5, string as_section,string as_key)
        {
            as_section = as_section.ToLower();
            as_key = as_key.ToLower();
            return ls_md5+"{:=;=:}"+as_section+"{--sep--__;,.;,,.,._,.;,.user@mail.example}"+as_key;
        }
 
    }
}
