/*
 * Content readers for stage data. The script object parses its own fields from the stream, while
 * the stage list and each stage definition are filled field by field. StageList reads its start
 * value and then an array of StageDef, and ReadObject decodes each element through StageDefReader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace	OctagonLibrary.Stage
{
	public	class	StageScriptDataReader	:	ContentTypeReader<StageScriptData>
	{
		protected override StageScriptData Read(ContentReader input, StageScriptData existingInstance)
		{
			StageScriptData	data=new	StageScriptData(input);
			return	data;
		}
	}

	public	class	StageListReader	:	ContentTypeReader<StageList>
	{
		protected override StageList Read(ContentReader input, StageList existingInstance)
		{
			StageList	list=new	StageList();
			list.Start=input.ReadObject<string>();
			list.StageDefList=input.ReadObject<StageDef[]>();
			return	list;
		}
	}


	public	class	StageDefReader	:	ContentTypeReader<StageDef>
	{
		protected override StageDef Read(ContentReader input, StageDef existingInstance)
		{
			StageDef	def=new	StageDef();
			// The field order is id, asset name, success, then fail, and it must match the writer.
			def.id=input.ReadObject<string>();
			def.AssetName=input.ReadObject<string>();
			def.Success=input.ReadObject<string>();
			def.Fail=input.ReadObject<string>();
			return	def;
		}
	}




}
