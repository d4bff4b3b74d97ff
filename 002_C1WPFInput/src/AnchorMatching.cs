using System;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Core;
namespace C1.WPF.Input
{
	/// <summary>
	/// Specifies the matching behavior between two related anchors.
	/// </summary>
	public struct AnchorMatching
	{
		/// <summary>
		/// Gets or sets the anchor position of the fixed element.
		/// </summary>
		/// <value>The anchor position of the fixed element.</value>
		public Anchor FixedElementAnchor { get; set; }

		/// <summary>
		/// Gets or sets the anchor position of the movable element.
		/// </summary>
		/// <value>The anchor position of the movable element.</value>
		public Anchor MoveableElementAnchor { get; set; }

		/// <summary>
		/// Two matchings are equal when both the fixed and the movable anchors match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var am = (AnchorMatching)obj;
			return am.FixedElementAnchor == this.FixedElementAnchor &&
				am.MoveableElementAnchor == this.MoveableElementAnchor;
		}
		public override int GetHashCode()
		{
			// Combines both anchors so that equal matchings always produce equal hash codes.
			return this.FixedElementAnchor.GetHashCode() | this.MoveableElementAnchor.GetHashCode();
		}
		/// <summary>
		/// Defined through Equals so that == and != always agree with it.
		/// </summary>
		public static bool operator ==(AnchorMatching am1, AnchorMatching am2)
		{
			return am1.Equals(am2);
		}
		public static bool operator !=(AnchorMatching am1, AnchorMatching am2)
		{
			return !am1.Equals(am2);
		}
	}
}
