/*
 * These tests check core library types directly: TaskList's update order, deletion, duplicate
 * rejection and clearing; PadTrigger's first-frame press detection; and OBB's intersection with a
 * sphere. Pads are set through LibraryTest.Pad, and frames are LibraryTest.Frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using OctagonLibrary.Input;
using Xunit;

namespace Octagon.Tests.Library
{
    public class CoreTests
    {
        /// <summary>
        /// A task that only writes its name to the shared log on each Update, so the log records
        /// the update order.
        /// </summary>
        class NamedTask : Task
        {
            string name;
            List<string> log;

            public NamedTask(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public override void Update(GameTime gameTime)
            {
                log.Add(name);
            }

            public override void Draw(GameTime gameTime)
            {
            }
        }

        [Fact]
        public void TasksUpdateInTheOrderTheyWereRegisteredUntilDeleted()
        {
            var log = new List<string>();
            var tasks = new TaskList();
            var a = new NamedTask("a", log);
            var b = new NamedTask("b", log);
            tasks.Register(a);
            tasks.Register(b);
            tasks.Register(new NamedTask("c", log));
            // Deleting b before the Update means it is never updated.
            tasks.Delete(b);
            tasks.Update(LibraryTest.Frame());

            Assert.Equal(new[] { "a", "c" }, log);
            // Registering a task that is already in the list throws.
            Assert.Throws<System.Exception>(() => tasks.Register(a));
            tasks.Clear();
            Assert.True(tasks.IsEmpty);
        }

        [Fact]
        public void APadTriggerSeesAPressOnlyOnItsFirstFrame()
        {
            var pad = new PadTrigger(PlayerIndex.Two);
            // The first Update sees no button, which gives the trigger a released state to compare
            // with.
            LibraryTest.Pad(PlayerIndex.Two);
            pad.Update();
            LibraryTest.Pad(PlayerIndex.Two, Buttons.A);
            pad.Update();
            Assert.True(pad.IsPress(Buttons.A));
            Assert.True(pad.IsChange);
            // A is still held, since no pad state was changed, yet it no longer counts as a press
            // or a change.
            pad.Update();
            Assert.False(pad.IsPress(Buttons.A));
            Assert.False(pad.IsChange);
        }

        [Fact]
        public void AnOrientedBoxMeetsASphereNearItsTurnedSide()
        {
            // The box spans 2 by 2 by 8: half sizes 1, 1 and 4.
            var box = new BoundingBox(new Vector3(-1, -1, -4), new Vector3(1, 1, 4));
            OBB obb = OBB.CreateFromABB(ref box);
            // Turning 90 degrees around Y lays the long axis along X. Moving by 10 then puts the
            // box from X = 6 to X = 14, with Z from -1 to 1.
            Matrix turn = Matrix.CreateRotationY(MathHelper.ToRadians(90)) * Matrix.CreateTranslation(10, 0, 0);
            OBB turned;
            OBB.Transform(ref obb, out turned, ref turn);

            // This sphere's centre is 0.5 past the X = 14 end and its radius is 1, so it overlaps
            // the box.
            var near = new BoundingSphere(new Vector3(14.5f, 0, 0), 1);
            // This sphere's centre is 3.5 beyond the Z = 1 side and its radius is 1, so it misses.
            var far = new BoundingSphere(new Vector3(10, 0, 4.5f), 1);
            Vector3 closest;
            Assert.True(turned.Intersects(ref near, out closest));
            // The closest point on the box lies on its X = 14 face.
            Assert.Equal(14, closest.X, 3);
            Assert.False(turned.Intersects(ref far, out closest));
        }
    }
}
