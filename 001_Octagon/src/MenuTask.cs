/*
 * Builds a gamepad-driven vertical menu and a root menu that records which entry was picked.
 * MenuTask polls player one's pad each Update, moves a wrapping selection with the D-pad, and on A
 * calls OnSelectEntry, which forwards to the chosen MenuEntry; each entry is then updated with
 * whether it is selected. Draw stacks the entries downward and adds a centered, enlarged title in
 * one SpriteBatch pass. RootMenuTask fills the list with nine entries whose handlers set game
 * options, store a RootMenuEntry value and set isExiting, so the owner can read SelectEntry once
 * the task ends.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octagon
{
    public class MenuWindowEntry
    {
        #region Initialization


        public MenuWindowEntry()
        { 
        }
        #endregion
    }

    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry.
    /// </summary>
    public class MenuTask : OctagonLibrary.Task
    {
        #region Fields

        /// <summary>
        /// Index into menuEntries of the highlighted entry. It starts at 0 and is kept in range by
        /// the wrap logic in Update.
        /// </summary>
        int selectedEntry;
        string menuTitle;

        SpriteBatch spriteBatch;
        SpriteFont font;

        public SpriteBatch SpriteBatch { get { return spriteBatch; } }
        public SpriteFont Font { get { return font; } }

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Polled once at the start of every Update, before any button is checked.
        /// </summary>
        private PadTrigger padtrigger = new PadTrigger(PlayerIndex.One);

        
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuTask(string menuTitle)
            : base()
        {
            this.menuTitle = menuTitle;

            font = GameMain.Instance.Content.Load<SpriteFont>("ComicSans");
            spriteBatch = new SpriteBatch(GameMain.Instance.GraphicsDevice);
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Virtual so a derived menu can intercept a selection. The base version calls
        /// OnSelectEntry on the entry at that index.
        /// </summary>
        public virtual void OnSelectEntry(int entryIndex)
        {
            menuEntries[entryIndex].OnSelectEntry();
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            padtrigger.Update();

            // Only one of Up, Down and A acts per frame, in that priority, because of the else-if
            // chain.
            if (padtrigger.IsPress(Buttons.DPadUp))
            {
                selectedEntry--;

                // Wraps to the last entry: with nine entries, Up from 0 gives -1, which becomes 8.
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }
            else if (padtrigger.IsPress(Buttons.DPadDown))
            {
                selectedEntry++;

                // Wraps to the first entry: with nine entries, Down from 8 gives 9, which becomes
                // 0.
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }
            else if (padtrigger.IsPress(Buttons.A))
            {
                OnSelectEntry(selectedEntry);
            }
            
            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Passes this menu and the selected flag, so each entry can act on whether it is
                // highlighted.
                bool isSelected = (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // position of the first entry
            Vector2 position = new Vector2(100, 150);

            // start the spritebatch to draw the MenuEntries.
            spriteBatch.Begin();

            // Each entry is drawn at the running position, then y advances by that entry's own
            // height. Entries of differing heights therefore stack without overlapping.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                bool isSelected = (i == selectedEntry);
                menuEntry.Draw(this, position, isSelected, gameTime);
                
                // increment the y position
                position.Y += menuEntry.GetHeight(this);
            }

            // make the menu title slighly larger
            Vector2 titlePosition = new Vector2(426, 80);
            // Half the measured size is used as the origin, so the title's center lands on (426,
            // 80) and the 1.25 scale grows it around that center.
            Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
            Color titleColor = new Color(192, 192, 192, 255);
            float titleScale = 1.25f;

            // draw the menu title
            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor,
                0, titleOrigin, titleScale, SpriteEffects.None, 0);

            // end the spritebatch
            spriteBatch.End();
        }
        #endregion
    }

    /// <summary>
    /// Root menu whose handlers record the choice in SelecteMenuEntry and then set isExiting. The
    /// owner reads SelectEntry afterwards to decide where to go.
    /// </summary>
    public class RootMenuTask : MenuTask
    {
        RootMenuEntry SelecteMenuEntry;

        public RootMenuEntry SelectEntry { get { return SelecteMenuEntry; } }

        public RootMenuTask(string  menuTitle)
            : base(menuTitle)
        {
            
            // List order below fixes both screen order and selection index: Title is 0,
            // PlayGame(Single) is 1, and so on down to Cledit at 8.
            MenuEntry titleMenuEntry = new MenuEntry("Title");
            MenuEntry playgameMenuEntry1p = new MenuEntry("PlayGame(Single)");
            MenuEntry playgameMenuEntry2p = new MenuEntry("PlayGame(Multi)");
            MenuEntry createNetworkMenuEntryLAN = new MenuEntry("CreateNetwork(LAN)");
            MenuEntry createNetworkMenuEntryLIVE = new MenuEntry("CreateNetwork(Live)");
            MenuEntry joinNetworkMenuEntryLAN = new MenuEntry("JoinNetwork(LAN)");
            MenuEntry joinNetworkMenuEntryLIVE = new MenuEntry("JoinNetwork(Live)");            
            MenuEntry gameoverMenuEntry = new MenuEntry("GameOver");
            MenuEntry cleditMenuEntry = new MenuEntry("Cledit");

            // Hook up menu event handlers.
            titleMenuEntry.Selected += TitleMenuEntrySelected;
            playgameMenuEntry1p.Selected += PlayGameMenuEntrySelected;
            gameoverMenuEntry.Selected += GameOverMenuEntrySelected;
            playgameMenuEntry2p.Selected += LocalMultiMenuEntrySelected;
            createNetworkMenuEntryLAN.Selected += LANSessionMenuEntrySelected;
            createNetworkMenuEntryLIVE.Selected += LiveSessionMenuEntrySelected;
            joinNetworkMenuEntryLAN.Selected += JoinLANSessionMenuEntrySelected;
            joinNetworkMenuEntryLIVE.Selected += JoinLiveSessionMenuEntrySelected;
            cleditMenuEntry.Selected += CleditMenuEntry_Selected;

            // Add entries to the menu.
            menuEntries.Add(titleMenuEntry);
            menuEntries.Add(playgameMenuEntry1p);
            menuEntries.Add(playgameMenuEntry2p);
            menuEntries.Add(createNetworkMenuEntryLAN);
            menuEntries.Add(createNetworkMenuEntryLIVE);
            menuEntries.Add(joinNetworkMenuEntryLAN);
            menuEntries.Add(joinNetworkMenuEntryLIVE);
            menuEntries.Add(gameoverMenuEntry);
            menuEntries.Add(cleditMenuEntry);
        }
        #region Handle Input
        private void TitleMenuEntrySelected(object sender, EventArgs e)
        {
            SelecteMenuEntry = RootMenuEntry.Title;
            // Every handler here stores its choice before setting isExiting, so SelectEntry
            // already holds a value when the flag is observed.
            isExiting = true;
        }

        private void PlayGameMenuEntrySelected(object sender, EventArgs e)
        {
            // The play options are stored on the shared GameMain instance, where code running
            // after this menu can read them.
            GameMain.Instance.GameOption.playMode = GamePlayMode.Single;
            GameMain.Instance.GameOption.sessionMode = SessionMode.Local_1P;

            SelecteMenuEntry = RootMenuEntry.PlayGame;
            isExiting = true;
        }

        private void GameOverMenuEntrySelected(object sender, EventArgs e)
        {
            SelecteMenuEntry = RootMenuEntry.GameOver;
            isExiting = true;
        }

        private void LocalMultiMenuEntrySelected(object sender, EventArgs e)
        {
            GameMain.Instance.GameOption.playMode = GamePlayMode.Multi;
            GameMain.Instance.GameOption.sessionMode = SessionMode.Local_2P;

            SelecteMenuEntry = RootMenuEntry.PlayGame2p;
            isExiting = true;
        }

        private void LANSessionMenuEntrySelected(object sender, EventArgs e)
        {
            SessionOption option = new SessionOption();

            // Starts creating a LAN session with default options before leaving the menu, and
            // marks this machine as the server.
            GameMain.Instance.NetworkManager.CreateSystemLink(option, null);
            GameMain.Instance.GameOption.playMode = GamePlayMode.MultiLAN;
            GameMain.Instance.GameOption.sessionMode = SessionMode.Server;

            SelecteMenuEntry = RootMenuEntry.Network;
            isExiting = true;
        }

        /// <summary>
        /// Live choices only record Network; unlike the LAN handlers, they leave playMode and
        /// sessionMode unchanged and start no session.
        /// </summary>
        private void LiveSessionMenuEntrySelected(object sender, EventArgs e)
        {
            SelecteMenuEntry = RootMenuEntry.Network;
            isExiting = true;
        }
        private void JoinLANSessionMenuEntrySelected(object sender, EventArgs e)
        {
            SessionOption option = new SessionOption();

            // Starts a LAN session search with default options and marks this machine as a client.
            GameMain.Instance.NetworkManager.FindSystemLink(option, null);
            GameMain.Instance.GameOption.playMode = GamePlayMode.MultiLAN;
            GameMain.Instance.GameOption.sessionMode = SessionMode.Client;

            SelecteMenuEntry = RootMenuEntry.Network;
            isExiting = true;
        }

        private void JoinLiveSessionMenuEntrySelected(object sender, EventArgs e)
        {
            SelecteMenuEntry = RootMenuEntry.Network;
            isExiting = true;
        }

        private void CleditMenuEntry_Selected(object sender, EventArgs e)
        {
            SelecteMenuEntry = RootMenuEntry.Cledit;
            isExiting = true;
        }
        #endregion
    }
}
