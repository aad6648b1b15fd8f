/*
 * Carries one input action: a wrapper class holds a struct with an InputType, integer x, y and
 * state values, and a text string.
 */
using ElfControl.Entitys;

namespace ElfControl.Servers.Interfaces {

	public class EifControlDto {
		public EifInputDto input {
			get;
			set;
		}
	}

	public struct EifInputDto {
		public InputType type {
			get;
			set;
		}
		public int x {
			get;
			set;
		}
		public int y {
			get;
			set;
		}
		public int state {
			get;
			set;
		}
		public string text {
			get;
			set;
		}
	}
}
