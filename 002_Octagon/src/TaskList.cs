/*
 * Runs game tasks kept in a doubly linked list bounded by two dummy sentinel nodes, Head and
 * Terminator, so inserting and unlinking never meets a null neighbour at the ends. Register
 * appends a task just before Terminator. Delete and Clear unlink nodes and null their links.
 * Update and Draw walk from Head to Terminator, calling each task in registration order. Tasks
 * carry their own Prev and Next links.
 */
using Microsoft.Xna.Framework;
using System;

namespace	OctagonLibrary
{
	public	class	TaskList
	{
		/// <summary>
		/// タスクリストの終点
		/// </summary>
		Task	Terminator	=	new	DummyTask();

		/// <summary>
		/// タスクリストの始点
		/// </summary>
		Task	Head		=	new	DummyTask();


		Game	game;
		public	Game	Game
		{
			get
			{
				return	game;
			}
		}


		/// <summary>
		/// タスクリストが空ならtrue
		/// 始点タスクが終端タスクにつながってたらタスクリストは空でしょう、的な。
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return Head.Next == Terminator;

			}

		}

		class	DummyTask	:	Task
		{
			public	override	void	Update(GameTime  gameTime)
			{
				return;
			}

			public	override	void	Draw(GameTime  gameTime)
			{
			}
		}

		public	TaskList()
		{
			Head.Prev=null;
			Head.Next=Terminator;

			Terminator.Prev=Head;
			Terminator.Next=null;
		}

		~TaskList()
		{

		}


		public	void	Update(GameTime  gameTime	)
		{
			Task	currenttask=Head.Next;
			// The next node is fetched before Update is called so that the current task can Delete
			// itself during its own Update without breaking the walk.
			while(currenttask!=Terminator){
				Task	task=currenttask;
				currenttask	=	currenttask.Next;
				task.Update(gameTime);
			}
		}

		public	void	Draw(GameTime  gameTime	)
		{
			Task	currenttask=Head.Next;
			while(currenttask!=Terminator){
				Task	task=currenttask;
				currenttask	=	currenttask.Next;
				task.Draw(gameTime);
			}
		}

		/// <summary>
		/// タスク登録
		/// </summary>
		/// <param name="newtask">登録するタスク</param>
		public	void	Register(	Task	newtask	)
		{
			// 登録先が開放されてなかったら、タスク二重登録禁止なエラーね
			if(newtask.Next!=null	&& newtask.Prev!=null	){
				throw	new Exception("タスクを二重に登録しています");
			}

			//終了マーカーにつなげる
			newtask.Prev=Terminator.Prev;
			// The new task takes the old tail as Prev, becomes Terminator's Prev, and then the old
			// tail points forward to it. For example, Head<->A<->Terminator with B added becomes
			// Head<->A<->B<->Terminator.
			Terminator.Prev=newtask;
			newtask.Prev.Next=newtask;
			newtask.Next=Terminator;

		}

		/// <summary>
		/// タスク消去
		/// </summary>
		/// <param name="targettask">タスク</param>
		public	void	Delete(	Task	targettask	)
		{
			// Both neighbours exist for a linked task because the sentinels stay at the ends. The
			// links are nulled afterwards so that Register accepts the task again.
			targettask.Prev.Next=targettask.Next;
			targettask.Next.Prev=targettask.Prev;
			targettask.Next=null;
			targettask.Prev=null;
		}

		/// <summary>
		/// タスクリストを全部消す
		/// </summary>
		public	void	Clear()
		{
			Task	currenttask=Head.Next;

			while(currenttask!=Terminator){
				// Next is saved before the links are nulled; when the loop ends, Head links
				// directly to Terminator.
				Task	next=currenttask.Next;
				currenttask.Prev.Next=currenttask.Next;
				currenttask.Next.Prev=currenttask.Prev;
				currenttask.Next=null;
				currenttask.Prev=null;
				currenttask=	next;
			}
		}
		
	}


	/// <summary>
	/// Base for list items; Prev and Next are set by TaskList and are null while the task is not
	/// registered.
	/// </summary>
	public	abstract	class	Task
	{

		protected internal	Task	Prev;
		protected internal	Task	Next;
		protected	bool	isExiting;
	
		public	abstract	void	Update(GameTime  gameTime);
		public	abstract	void	Draw(GameTime  gameTime);
		public	bool	IsExit
		{
			get
			{
				return	this.isExiting;
			}
		}

		/// <summary>
		/// If its links are still set, the finalizer joins the task's neighbours to each other.
		/// </summary>
		~Task()
		{
			if(Prev!=null)
				Prev.Next=Next;
			if(Next!=null)
				Next.Prev=Prev;
		}
	}
}
