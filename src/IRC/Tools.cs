using System;
using System.IO;
using System.Text.RegularExpressions;

namespace IRC {
	/// <summary>
	/// Class containing various functions.
	/// </summary>
	/// 

	public class Tools {

		private MainForm mainForm;

		// Construct
		public Tools(MainForm _mainForm) {
			mainForm = _mainForm;
		}

		public string GetRand() {
			// Makes a new clock-seeded Random on each call and returns a value like "[12345]".
			Random rand = new Random();
			int a = rand.Next();
			return "[" + a.ToString() + "]";
		}

		/// <summary>
		/// Converts bold to rtf bold.
		/// </summary>
		/// <param name="_Str">String to convert.</param>
		/// <param name="_Strip">Remove colors.</param>
		/// <returns></returns>
		public string FixBold(string _Str, bool _Strip) {
			bool Boldset = false;
			string Output = null;
			string[] Param = _Str.Split('\u0002');

			if (Param.Length > 1) {
				Output += Param[0];
				for (int i=1; i < Param.Length; i++) {
					if (_Strip == false) {
						if (!Boldset) {
							Output += "\\b "+Param[i];
							Boldset = true;
						}
						else {
							Output += "\\b0 "+Param[i];
							Boldset = false;
						}
					}
					else {
						Output += Param[i];
					}
				}
				if (Boldset) {
					Output += "\\b0 ";
				}
			}
			else {
				// Text with no bold character, including an empty string, is returned unchanged.
				Output = _Str;
			}

			Param = null;

			return Output;
		}

		/// <summary>
		/// Converts colors to rtf colors.
		/// </summary>
		/// <param name="_Str">String to convert.</param>
		/// <param name="_Strip">Remove colors.</param>
		/// <returns></returns>
		public string FixColors(string _Str, bool _Strip) {

			string[] Param = _Str.Split('\u0003');
			string[] PString;
			string PValue;
			
			string Output = null;
			Match aMatch;
			bool Colorset = false;

			
			

			if (Param.Length > 1) {
				Output += Param[0];
				for (int i=1; i < Param.Length; i++) {
		
					aMatch = new Regex("^(\\d{1,2}\\,\\d{1,2}|\\d{1,2})").Match(Param[i]);

					if (aMatch.Success && aMatch.Captures.Count > 0) {
						PValue = aMatch.Captures[0].ToString();
						
						if (PValue.IndexOf(",") > -1) {
							if (_Strip == false) {
								PString = PValue.Split(',');
								
								if (Colorset) {
									// Closes the previous background before a new one starts.
									Output += "\\highlight0 ";
								}

								Output += "\\cf"+(Convert.ToInt32(PString[0])+1)+"\\highlight"+(Convert.ToInt32(PString[1])+1)+" "+Param[i].Substring(PValue.Length, Param[i].Length - PValue.Length);
								
								Colorset = true;
							}
							else {
								Output += Param[i].Substring(PValue.Length, Param[i].Length - PValue.Length);
							}
						}
						else {
							if (_Strip == false) {
								Output += "\\cf"+(Convert.ToInt32(PValue)+1)+" "+Param[i].Substring(PValue.Length, Param[i].Length - PValue.Length);
							}
							else {
								Output += Param[i].Substring(PValue.Length, Param[i].Length - PValue.Length);
							}

						}
					}
					else {
						// A colour character with no digits is dropped by the split, and the text
						// after it passes through.
						Output += Param[i];
					}
				}

				if (Colorset) {
					// Ends any background still open at the end of the line.
					Output += "\\highlight0 ";
					Colorset = false;
				}
			}
			else {
				Output = _Str;
			}

			Param = null;
			PString = null;
			aMatch = null;
			PValue = null;

			return Output;
		}

		/// <summary>
		/// Temporary debug code.
		/// </summary>
		public static void Debug(string _Str) {
			
			// Writes only if the file already exists.
			if(File.Exists(@"c:\debug.txt")) {
				using (StreamWriter w = File.AppendText(@"c:\debug.txt")) {
					w.WriteLine(DateTime.Now + " "+ _Str);
				}
			}
		}

		/// <summary>
		/// Logs line to file
		/// </summary>
		public void LogLine(string _Str, string _Server, string _Channel) {
			

			// Strips a trailing bracketed suffix, so "Irc.Net[2]" becomes "irc.net".
			int ServerPosition = _Server.LastIndexOf("[");
			string FixedServer;

			if (ServerPosition > -1) {
				FixedServer = _Server.Substring(0,ServerPosition).ToLower();
			}
			else {
				FixedServer = _Server.ToLower();
			}

			string aPath = "";
			string sPath = "";
			bool GoodPath = true;

			// Either uses a folder per server holding channel.txt, or a flat file named "server -
			// channel.txt" in LogFolder.
			if (mainForm.LogMakeFolder == true) {
				sPath = mainForm.LogFolder+"\\"+FixedServer;
				aPath = sPath+"\\"+_Channel+".txt";
			}
			else {
				sPath = mainForm.LogFolder;
				aPath = sPath+"\\"+FixedServer+" - "+_Channel+".txt";
			}
			
			// Before creating the folder or writing, checks that the log file lies directly in
			// sPath.
			GoodPath = IsInFolder(aPath, sPath);

			DirectoryInfo aDirInfo = new DirectoryInfo(sPath);
			
			if (GoodPath && !aDirInfo.Exists) {
				try {
					aDirInfo.Create();
				}
				catch {
					GoodPath = false;
				}
			}
			aDirInfo = null;

			if (GoodPath) {
				
				if (_Str != null && _Str != "") {
					
					

					if (mainForm.LogUseTime) {
						
						

						string format = mainForm.LogTimeFormat;
						string year = DateTime.Now.Year.ToString();
						string month = DateTime.Now.Month.ToString();
						string day = DateTime.Now.Day.ToString();
						string hour = DateTime.Now.Hour.ToString();
						string minute = DateTime.Now.Minute.ToString();
						string second = DateTime.Now.Second.ToString();

						// Pads hours, minutes, seconds, day and month to two digits, but not the
						// year. At 9:05:07, the format "[%h:%m]" becomes "[09:05]". Replace is
						// case-sensitive, so %M is the month and %m the minute.
						if (hour.Length == 1) {
							hour = "0"+hour;
						}

						if (minute.Length == 1) {
							minute = "0"+minute;
						}

						if (second.Length == 1) {
							second = "0"+second;
						}

						if (day.Length == 1) {
							day = "0"+day;
						}

						if (month.Length == 1) {
							month = "0"+month;
						}

						format = format.Replace("%Y",year);
						format = format.Replace("%M",month);
						format = format.Replace("%D",day);
						format = format.Replace("%h",hour);
						format = format.Replace("%m",minute);
						format = format.Replace("%s",second);

						_Str = format + " " +_Str;
						
						format = null;
						year = null;
						month = null;
						day = null;
						hour = null;
						minute = null;
						second = null;
					}

					
					
					try {
						// Opens, appends and closes the file for each line, and ignores any write
						// failure.
						StreamWriter w = File.AppendText(@aPath);
						w.WriteLine(_Str);
						w.Close();
						w = null;
					}
					catch {
					}
				}
			}

			ServerPosition = -1;
			FixedServer = null;
			aPath = null;
			sPath = null;
		}

		/// <summary>
		/// Checks that a file path lies directly in the given folder.
		/// </summary>
		private static bool IsInFolder(string _File, string _Folder) {
			try {
				// Compares normalized full paths, ignoring case and trailing separators. A file
				// like "logs\\..\\x.txt" resolves outside "logs" and returns false, and any path
				// exception also gives false.
				string folder = Path.GetFullPath(_Folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string parent = Path.GetDirectoryName(Path.GetFullPath(_File));
				return parent != null && string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), folder, StringComparison.OrdinalIgnoreCase);
			}
			catch {
				return false;
			}
		}

		public string UnixTimeToDate(double _Time) {
			System.DateTime Origin = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
			// Adds the seconds to 1970-01-01 without any time zone conversion, then formats the
			// result with the current culture's short date and time.
			Origin = Origin.AddSeconds(_Time);
			string FixedTime = Origin.ToShortDateString()+" "+Origin.ToShortTimeString();

			return FixedTime;
		}

		/// <summary>
		/// Convert DateTime to INT (Unixtime).
		/// </summary>
		public int DateToUnixTime() {
			TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
			// Counts UTC seconds since 1970 and truncates them to an int.
			int secondsSinceEpoch = (int) t.TotalSeconds;
			return secondsSinceEpoch;
		}

		/// <summary>
		/// Shared across calls. Next(1, 15) returns a value from 1 to 14, since the upper bound is
		/// exclusive.
		/// </summary>
		private static Random X = new Random();

		public static int GetRandInt() {
			return X.Next(1, 15);
		}

	}
}
