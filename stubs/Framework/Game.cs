// Stand-in for XNA 3.1: Game. Run() calls Initialize (whose base loads the content), then Update and Draw at a fixed
// step of 1/60 s in real time until Exit(). Tick() runs one frame (the first one initializes the game); tests call it
// to run frames without waiting.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        static readonly TimeSpan step = TimeSpan.FromTicks(166667);     // XNA の 1/60 秒
        TimeSpan totalGameTime;
        bool initialized;
        bool exiting;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Content = new ContentManager(Services);
            Screen.Clear();
        }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        /// <summary>
        /// Always true here; XNA's is false while the game window lacks focus.
        /// </summary>
        public bool IsActive { get { return true; } }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!exiting)
            {
                Tick();
                // XNA's fixed step runs extra Updates when it falls behind; here each pass runs
                // exactly one Update and at most one Draw, and a negative wait only skips the
                // sleep, so game time may lag real time.
                TimeSpan wait = totalGameTime - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
            }
            UnloadContent();
        }

        // 一フレーム分の Update と Draw (テストは待たずにこれを呼ぶ)。Exit() の後は false
        public bool Tick()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            Input.Terminal.Poll();
            totalGameTime += step;
            GameTime gameTime = new GameTime(totalGameTime, step);
            Update(gameTime);
            if (!exiting)
            {
                Draw(gameTime);
                Screen.Present();
            }
            return !exiting;
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
            {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Every component is updated, in the order it was added; XNA's skips components that are
        /// not Enabled and sorts the rest by UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
            {
                component.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        System.Collections.Generic.Dictionary<Type, object> services = new System.Collections.Generic.Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            services.Add(type, provider);
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
        }

        public bool SynchronizeWithVerticalRetrace { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        // 最初に使われた時に、希望の大きさのバックバッファで作る
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                if (device == null)
                {
                    device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
                }
                return device;
            }
        }
    }
}
