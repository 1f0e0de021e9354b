/*
 * Holds a named frame marker with a frame number, a command value and a jump target name, all
 * plain settable values, with the name defaulting to "NamedFrame".
 */
using System.Runtime;




using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace OctagonLibrary.UI
{
	public	class	NamedFrameData
	{
		string	name	=	"NamedFrame";
		public	string Name
		{
			set
			{
				name=value;
			}
			get
			{
				return	name;
			}
		}

		int	frame;
		public	int	Frame
		{
			get
			{
				return	frame;
			}
			set
			{
				frame=value;
			}
		}

		NamedFrameType	command;
		public	NamedFrameType Command
		{
			set
			{
				command=value;
			}
			get
			{
				return	command;
			}
		}

		/// <summary>
		/// The target is kept as a name rather than a frame number, and no lookup happens here.
		/// </summary>
		string	jumpframe;
		public	string	JumpFrame
		{
			set	
			{
				jumpframe=value;
			}
			get
			{
				return	jumpframe;
			}
		}

		

	}

}
