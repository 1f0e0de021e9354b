/*
 * These tests start the game at its title and walk its menus with Press and Choose. They cover pad
 * sign-in, the trial and paid menus, the marketplace, the ad screen, exiting and the help pages.
 * The trial is the default. Setting Guide.SimulateTrialMode to false before ToMainMenu gives the
 * paid menus. ToMainMenu takes the game from Press Start to the main menu with Start on the
 * default pad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Octagon.Tests.Game
{
    public class TitleTests : GameTest
    {
        void ToMainMenu()
        {
            Assert.True(UntilShown("Press Start"));
            Press(Buttons.Start);
            Assert.True(UntilShown("Single Player"));
        }

        [Fact]
        public void StartUpShowsPressStartAndStartSignsInThatPadAndOpensTheTrialMenu()
        {
            Assert.True(UntilShown("Press Start"));
            Assert.Contains("OCTAGON", Screen);

            // Start is pressed on pad Two, not pad One, so the check below can show that the pad
            // that pressed becomes the first player.
            GamePad.SetState(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start));
            Frames(3);
            Release(PlayerIndex.Two);
            Assert.True(UntilShown("Unlock Full Game"));

            Assert.Equal(PlayerIndex.Two, Game.GameOption.Player[0].Index);
            // Exactly one gamer is signed in, namely the one who pressed Start.
            Assert.Single(Gamer.SignedInGamers);
            Assert.Contains("Return to Arcade", Screen);
            // The trial menu has no Multi Player item.
            Assert.DoesNotContain("Multi Player", Screen);
        }

        [Fact]
        public void UnlockReachesTheMarketplaceWhichBuysNothing()
        {
            ToMainMenu();
            Choose("Unlock Full Game");
            Frames(30);

            // The marketplace is only written to Output, and no purchase happens, so the game
            // stays in trial mode.
            Assert.Contains("[Marketplace]", Output);
            Assert.True(Guide.IsTrialMode);
            Assert.Contains("Unlock Full Game", Screen);
        }

        [Fact]
        public void ReturnToArcadeInTheTrialShowsTheAdScreenWhichLeadsBackToTheTitleOrOut()
        {
            ToMainMenu();
            Choose("Return to Arcade");
            Assert.True(UntilShown("Thank you for playing"));

            Choose("Purchase");
            Assert.Contains("[Marketplace]", Output);
            Assert.True(Guide.IsTrialMode);
            Choose("Return to Title");
            Assert.True(UntilShown("Press Start"));

            // A leaves the title screen as well as Start.
            Press(Buttons.A);
            Assert.True(UntilShown("Single Player"));
            Choose("Return to Arcade");
            Assert.True(UntilShown("Thank you for playing"));
            Choose("Exit Game");
            // Exit Game stops the game itself, which IsRunning shows.
            Assert.True(Until(() => !IsRunning));
        }

        [Fact]
        public void PaidTheFullMenuChoosesStorageAndReturnToArcadeEndsTheProgram()
        {
            Guide.SimulateTrialMode = false;
            ToMainMenu();
            // Leaderboards shows only in the paid menu, so its presence proves full mode.
            Assert.Contains("Leaderboards", Screen);
            // In full mode a storage device is chosen after the main menu opens.
            Assert.True(Until(() => Game.StorageDevice != null));

            Choose("Return to Arcade");
            // In full mode, Return to Arcade ends the program directly, with no ad screen.
            Assert.True(Until(() => !IsRunning));
        }

        [Fact]
        public void PaidTheMultiPlayerSystemLinkAndHelpMenusOpenAndClose()
        {
            Guide.SimulateTrialMode = false;
            ToMainMenu();
            Choose("Multi Player");
            Assert.True(UntilShown("Local Game"));
            Choose("System Link Game");
            Assert.True(UntilShown("Quick Match"));
            Press(Buttons.B);
            Assert.True(UntilShown("Local Game"));
            // Back leaves the multi-player menu, as B left the System Link menu.
            Press(Buttons.Back);
            Assert.True(UntilShown("Leaderboards"));

            Choose("How to Play");
            // Presses A five times for pages 1 to 5. UntilShown runs on every page, but only page
            // 1 must show its first-page text.
            for (int page = 1; page < 6; page++)
            {
                Assert.True(UntilShown("Move with the left stick") || page > 1);
                Press(Buttons.A);
            }
            // After the last press the final help page about the shield is shown.
            Assert.True(UntilShown("Shots and hits spend the shield"));
            Press(Buttons.B);
            Assert.True(UntilShown("Leaderboards"));
        }
    }
}
