/*
 * Loads a sprite animation from a content stream in a fixed order: effect, textures, parts,
 * frames, then named sequences. Each later section refers to earlier ones by integer id. Parts
 * name a texture id, frames name part ids, and sequence items name frame ids, so the order of
 * reads in the constructor is required. An id that was not read earlier throws
 * KeyNotFoundException from the dictionary lookup. Parts keep their rectangle and origin as
 * fractions of the texture and cut size. Disposing the data disposes each loaded texture.
 */
using System;
using System.Runtime;




using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Graphics;

namespace OctagonLibrary.SpriteAnimation
{
	public class	SpriteAnimationData	:	IDisposable
	{
		SequenceCollection	sequence;
		public	SequenceCollection Sequence
		{
			get	{	return	sequence;	}
		}

		Effect	effect;
		public	Effect SpriteEffect
		{
			get	{	return	effect;	}
		}

		/// <summary>
		/// Holds the texture read last, so when several textures are loaded only the final one is
		/// exposed through SpriteTexture.
		/// </summary>
		Texture	texture;
		public	Texture SpriteTexture
		{
			get	{	return	texture;	}
		}

		/// <summary>
		/// Id lookups filled during loading: textures are consulted by ReadParts, parts by
		/// ReadFrame and frames by ReadSequence.
		/// </summary>
		Dictionary<int,Texture> textures	=	new	Dictionary<int,Texture>();
		Dictionary<int,Parts>	parts		=	new	Dictionary<int, Parts>();
		Dictionary<int,Frame[]>	frame		=	new	Dictionary<int, Frame[]>();


		public SpriteAnimationData(	ContentReader	input	)
		{
			this.effect=input.ReadObject<Effect>();

			// The texture count comes before the texture records, and a count of zero leaves
			// SpriteTexture null.
			int	num	=input.ReadObject<int>();
			for(int	i=0;i<num;i++)
				this.ReadTexture(input);

			this.ReadParts(input);
			this.ReadFrame(input);
			this.ReadSequence(input);
		}

		void	ReadTexture(	ContentReader	input	)
		{
			int	id=input.ReadObject<int>();
			Texture	texture=input.ReadObject<Texture>();

			// A repeated id replaces the earlier entry.
			textures[id]=texture;
			this.texture=texture;
		}

		void	ReadParts(	ContentReader	input	)
		{
			int	num=input.ReadObject<int>();
			for(int	i=0;i<num;i++)
			{
				int	id=input.ReadObject<int>();
				int	textureid=input.ReadObject<int>();
				// The texture id must already have been read, because Parts consumes its own
				// rectangle and origin values from the same stream.
				Parts	parts=new	Parts(textures[textureid],input);
				this.parts[id]=parts;
			}
		}
		
		void	ReadFrame(	ContentReader	input	)
		{
			int	num=input.ReadObject<int>();
			for(int	i=0;i<num;i++)
			{
				int	id=input.ReadObject<int>();
				List<Frame>	frames=new	List<Frame>();

				// Each frame record lists its part layers first and its particle layers second,
				// and the array keeps that order. For example, 2 parts and 1 particle give
				// [PartsFrame, PartsFrame, ParticleFrame].
				int	partsnum=input.ReadObject<int>();
				for(int	partsframeindex=0;partsframeindex<partsnum;partsframeindex++)
				{
					int	partsid=input.ReadObject<int>();
					Parts parts=this.parts[partsid];

					Frame	framedata=new PartsFrame(parts,input);
					frames.Add(framedata);
				}

				int partcnum=input.ReadObject<int>();
				for(int	partcframeindex=0;partcframeindex<partcnum;partcframeindex++)
				{
					ParticleFrame	framedata=new ParticleFrame(input);
					frames.Add(framedata);
				}

				// The array stored under a frame id is the same instance handed to every
				// SequenceItem that names that id.
				Frame[] frm=new Frame[frames.Count];
				frames.CopyTo(frm);
				this.frame[id]=frm;
			}
		}

		void	ReadSequence(	ContentReader	input	)
		{
			Dictionary<string,Sequence>	seq=new	Dictionary<string, Sequence>();
			int	num=input.ReadObject<int>();
			for(int	index=0;index<num;index++)
			{
				string	name=input.ReadObject<string>();
				bool	isloop=input.ReadObject<bool>();
				int	itemnum=input.ReadObject<int>();
				SequenceItem[] item=new SequenceItem[itemnum];
				for(int	itemindex=0;itemindex<itemnum;itemindex++)
				{
					int	frameid=input.ReadObject<int>();
					// The time is kept exactly as the integer read from the stream, with no
					// conversion.
					int	time=input.ReadObject<int>();
					Frame[] frme=frame[frameid];
					item[itemindex]=new	SequenceItem(frme,time);
				}

				Sequence	sq=new Sequence(item,isloop);
				// A duplicate sequence name replaces the earlier sequence.
				seq[name]=sq;

			}

			sequence=new SequenceCollection(seq);
		}



		/// <summary>
		/// Parts and frames still reference these textures after disposal.
		/// </summary>
		public	void	Dispose()
		{
			// テクスチャを解放
			foreach(KeyValuePair<int, Texture> pair in textures)
				pair.Value.Dispose();
		}
		
		
		
	}

	public class	Parts
	{
		Texture	texture;
		float	x;
		float	y;
		float	width;
		float	height;
		Vector2	origin;
		
		public	Texture	Texture
		{
			get	{	return	texture;	}
		}

		public	float	X
		{
			get	{	return	x;	}
		}

		public	float	Y
		{
			get	{	return	y;	}
		}

		public	float	Width
		{
			get	{	return	width;	}
		}

		public	float	Height
		{
			get	{	return	height;	}
		}

		public	Vector2	Origin
		{
			get	{	return	origin;	}
		}
		
		/// <summary>
		/// Reads x, y, width, height and origin in pixels, then normalizes them. For example, a
		/// 32x16 cut at (64,0) with origin (16,8) on a 256x128 texture gives x=0.25, y=0,
		/// width=0.125, height=0.125 and origin (0.5,0.5).
		/// </summary>
		public	Parts(	Texture	texture,ContentReader	input	)
		{
			this.texture=texture;
			// The cast requires a Texture2D, and any other Texture type throws
			// InvalidCastException.
			Texture2D	t=(Texture2D)this.texture;
			x=input.ReadObject<float>();
			y=input.ReadObject<float>();
			width=input.ReadObject<float>();
			height=input.ReadObject<float>();
			origin=input.ReadObject<Vector2>();
			// The origin must be divided while width and height are still in pixels, before the
			// lines below rescale them to texture fractions.
			origin.X/=width;
			origin.Y/=height;
			
			x/=t.Width;
			y/=t.Height;
			width/=t.Width;
			height/=t.Height;
		}
		
	}
	
	/// <summary>
	/// Base of the layers in a frame; the subclasses set Type to Parts or Particle so a reader
	/// knows which subclass it holds.
	/// </summary>
	public	class	Frame
	{
		protected	FrameType	type;
		public	FrameType	Type
		{
			get	{	return	type;	}
		}
		
	}
	
	public	class	PartsFrame	:	Frame
	{
		Vector3	position;
		Vector2	scale;
		float	angle;
		Parts	parts;
		
		public	Parts	Parts
		{
			get	{	return	parts;	}
		}
		
		public	Vector3	Position
		{
			get	{	return	position;	}
		}
		
		public	Vector2	Scale
		{
			get	{	return	scale;	}
		}
		
		public	float	Angle
		{
			get	{	return	angle;	}
		}
		
		/// <summary>
		/// Reads position, scale and angle in that order, after the caller has already read the
		/// part id.
		/// </summary>
		public	PartsFrame(	Parts	parts,ContentReader	input	)
		{
			this.parts=parts;
			type=FrameType.Parts;
			
			position=input.ReadObject<Vector3>();
			scale=input.ReadObject<Vector2>();
			angle=input.ReadObject<float>();
		}
		
	}

	
	public	class	ParticleFrame	:	Frame
	{
		Particle_Parameters	particle=new	Particle_Parameters();
		public	Particle_Parameters	Particle
		{
			get	{	return	particle;	}
		}
		
		/// <summary>
		/// Reads eleven particle values in a fixed order that must match the stream exactly.
		/// </summary>
		public	ParticleFrame(	ContentReader	input	)
		{
			type=FrameType.Particle;
			
			this.particle.count		=	input.ReadObject<int>();
			this.particle.position	=	input.ReadObject<Vector3>();
			this.particle.life		=	input.ReadObject<float>();
			this.particle.randomrot	=	input.ReadObject<bool>();
			this.particle.speedmin	=	input.ReadObject<float>();
			this.particle.speedmax	=	input.ReadObject<float>();
			this.particle.anglemin	=	input.ReadObject<Vector2>();
			this.particle.anglemax	=	input.ReadObject<Vector2>();
			this.particle.cut		=	input.ReadObject<Vector2>();
			this.particle.cutsize	=	input.ReadObject<float>();
			this.particle.scale		=	input.ReadObject<float>();
		}
	}

	public	class	Sequence
	{
		SequenceItem[]	item;
		public	SequenceItem[] Items
		{
			get	{	return	item;	}
		}

		bool	loop;
		public	bool	Loop
		{
			get	{	return	loop;	}
		}

		public	Sequence(	SequenceItem[] item,bool	loop	)
		{
			this.item=item;
			this.loop=loop;
		}
		
		
	}

	public	class	SequenceItem
	{

		Frame[]	frame;
		public	Frame[]	Frame
		{	
			get	{	return	frame;	}
		}

		int	time;
		public	int	Time
		{
			get	{	return	time;	}
		}

		

		public	SequenceItem(	Frame[] frame,int	time	)
		{
			this.frame=frame;
			this.time=time;
		}
	}


	public	class	SequenceCollection
	{
		Dictionary<string,Sequence>	dic;

		/// <summary>
		/// An unknown name throws KeyNotFoundException, since there is no fallback sequence.
		/// </summary>
		public	Sequence this[string name]
		{
			get
			{
				return	dic[name];
			}
		}

		public	SequenceCollection(	Dictionary<string,Sequence> dic	)
		{
			this.dic=dic;
		}
		
		
	}

}
