/*
 * UI image nodes that name a part from the shared UIData, keep a fill mode and flip flags, and
 * hold a destination rectangle. Setting Parts looks the name up and, when it is found, assigns
 * PartsData, which resets the rectangle to the part's cut size at 0,0. Cloning copies the values
 * through the setters, so the copied rectangle overrides the size that the Parts setter applies.
 */
using System.Runtime;




using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;


using	OctagonLibrary.Input;
namespace OctagonLibrary.UI
{
	public class	ImageNode	:	NodeData
	{
		string	parts;
		ImgeFillType	filltype;
		bool 	FlipH;
		bool	FlipV;
		Rectangle	rect;

		public string Parts
		{
			set
			{
				parts=value;
				// An unknown or null name is still stored, but it leaves the previous PartsData
				// and rectangle unchanged.
				if (value!=null && this.UIData.Parts.ContainsKey(parts))
				{
					this.PartsData=this.UIData.Parts[parts];
				}
			}
			get
			{
				return	parts;
			}
		}

		public ImgeFillType Fill
		{
			set
			{
				filltype=value;
			}
			get
			{
				return	filltype;
			}
		}

		public bool FlipHorizontally
		{
			set
			{
				FlipH=value;
			}
			get
			{
				return	FlipH;
			}
		}

		public bool FlipVertically
		{
			set
			{
				FlipV=value;
			}
			get
			{
				return	FlipV;
			}
		}

		public Rectangle Rectangle
		{
			set
			{
				this.rect=value;
			}
			get
			{
				return	rect;
			}
		}

		PartsData	partsdata;
		public	PartsData	PartsData
		{
			set
			{
				partsdata=value;
				// Any size set earlier through Rectangle is replaced here; for example, a 40x20
				// cut gives rect (0,0,40,20).
				rect.X=0;
				rect.Y=0;
				rect.Width=partsdata.CutRectangle.Width;
				rect.Height=partsdata.CutRectangle.Height;
			}
			get
			{
				return	partsdata;
			}
		}

		public ImageNode(UIData	data)	:base(data)
		{
			
		}

		protected override	NodeData	InternalClone()
		{
			ImageNode	copy=new	ImageNode(this.UIData);
			copy.Parts=Parts;
			copy.Fill=Fill;
			copy.FlipHorizontally=FlipHorizontally;
			copy.FlipVertically=FlipVertically;
			// Rectangle is assigned after Parts so that the source's rectangle, not the part's
			// default size, ends up in the copy.
			copy.Rectangle=Rectangle;
			return	copy;
		}

	}



	public class	ImagePresenterNode	:	ImageNode
	{
		public	ImagePresenterNode(UIData	data)	:	base(data)
		{

		}

		/// <summary>
		/// Repeats the base copy so that the clone keeps the ImagePresenterNode type.
		/// </summary>
		protected override	NodeData	InternalClone()
		{
			ImagePresenterNode	copy=new	ImagePresenterNode(this.UIData);
			copy.Parts=Parts;
			copy.Fill=Fill;
			copy.FlipHorizontally=FlipHorizontally;
			copy.FlipVertically=FlipVertically;
			copy.Rectangle=Rectangle;
			return	copy;
		}

	}

}
