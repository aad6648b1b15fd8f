/*
 * Data holder for a listing result: a boolean flag, root and path strings, and lists of directory
 * and file names.
 */
using ElfControl.Entitys;
using System.Collections.Generic;

namespace ElfControl.Servers.Interfaces {
	public class EifFilesDto {
		public bool ret {
			get;
			set;
		}
		public string Root {
			get;
			set;
		}
		public string Path {
			get;
			set;
		}
		public List<string> Dirs {
			get;
			set;
		}
		public List<string> Files {
			get;
			set;
		}
	}
}
