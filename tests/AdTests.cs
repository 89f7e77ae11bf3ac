/*
 * Drives a returning player's game through text commands and checks the ads. These are the
 * rewarded videos behind the shop's free diamonds and the game over menu's coin offer, the main
 * menu ad, the More games placement with its provider list and interval, and a house ad fetched
 * from the test server. The served settings passed to TestGame.Returning set up each case. The
 * checks read the screen text, saved prefs, server hit counts and the list of zones that the
 * FuseSDK type records as shown.
 */
using System.Collections.Generic;
using Xunit;

namespace DerbyTests
{
    /// <summary>Rewarded videos, interstitials and More games, house ads.</summary>
    public class AdTests
    {
        /// <summary>
        /// Reads the FuseSDK type's static ShownAds list by reflection. The tests treat it as the
        /// zones shown so far, in order, and either compare it whole or look for one zone in it.
        /// </summary>
        private static List<string> FuseShownAds(TestGame game)
        {
            return (List<string>)game.Type("FuseSDK").GetField("ShownAds").GetValue(null);
        }

        [Fact]
        public void TheShopsFreeDiamondsComeFromARewardedVideo()
        {
            using (TestGame game = TestGame.Returning())
            {
                Assert.Contains("ButtonFreeVC", game.Run("click ButtonShop"));

                string screen = game.Run("click ButtonFreeVC");
                Assert.Contains("menu: ShopMenu > MessageBox", screen);
                // The video pays 5 diamonds. The amount shows in the message box and is stored in
                // sf.vc.amount before ButtonOK is pressed.
                Assert.Contains("TextAmount=\"5\"", screen);
                Assert.Contains("earn_diamonds", FuseShownAds(game));
                Assert.Equal(5, game.PrefInt("sf.vc.amount"));

                screen = game.Run("click ButtonOK");
                // Only after OK do the gears read 5, and the shop stops offering the video.
                Assert.Contains("TextGears=\"5\"", screen);
                Assert.DoesNotContain("ButtonFreeVC", screen);
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheMainMenuAdAndMoreGamesGoThroughTheirPlacements()
        {
            using (TestGame game = TestGame.Returning("sf_gmg_link=http://gmg.test/"))
            {
                // Startup has already shown one Fuse ad, the main menu's, and it is recorded with
                // an empty zone name.
                Assert.Equal(new List<string> { "" }, FuseShownAds(game));
                // sf_gmg_link sets the page that More games opens, and the screen reports it as
                // opened.
                Assert.Contains("opened: http://gmg.test/", game.Run("click ButtonMoreGames"));
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void TheGameOverMenuShowsItsAdAndOffersCoinsForAVideoToAPlayerWithDiamonds()
        {
            // The player starts with 20 diamonds, the game over placement is served by fuse, and
            // the earn_diamonds zone is pointed at a zone named closed.
            using (TestGame game = TestGame.Returning("sf-vc-start-amount=20\nsf_ad_1=gameover:fuse\nsf_fuse_zone_earn_diamonds=closed"))
            {
                // The shop's video is closed before it ends (its zone pays nothing): no reward, now or with the next video.
                game.Run("click ButtonShop");
                Assert.Contains("TextGears=\"20\"", game.Run("click ButtonFreeVC"));
                game.Run("click ButtonBack");
                // These commands start Mission1, whose entry fee is 100, and wait out its
                // countdown. The three crashes then win the derby, as in DerbyTests.
                foreach (string command in new[] { "click ButtonStart", "click Mission1", "click ButtonStart", "click ButtonNext", "click ButtonStart", "wait 3" })
                    game.Run(command);
                game.Run("crash Player Viper 30");
                game.Run("crash Player Viper/Rear 10");
                game.Run("crash Hammer Rookie 40");
                Assert.Contains("RewardedAdButton(Clone)", game.Run("click ButtonNext"));
                // The list reads: the main menu ad, the shop video shown under the closed zone,
                // and the game over menu's own ad.
                Assert.Equal(new List<string> { "", "closed", "" }, FuseShownAds(game));

                string screen = game.Run("click RewardedAdButton(Clone)");
                Assert.Contains("earn_coins", FuseShownAds(game));
                Assert.Contains("TextAmount=\"250\"", screen);
                screen = game.Run("click ButtonOK");
                // The won derby leaves 1830 dollars (1000 - 100 fee + 800 rank money + 130 crash
                // money), and the 250-coin video makes 2080. Diamonds stay at 20 because the
                // closed shop video paid nothing.
                Assert.Contains("TextMoney=\"2080\" TextGears=\"20\"", screen);
                Assert.DoesNotContain("RewardedAdButton(Clone)", screen);
                Assert.Empty(game.Exceptions);
            }
        }

        [Fact]
        public void ThePlacementRotatesPastMissingAndSpentProviders()
        {
            // The placement lists four providers, two of them marked #1. Below, the first click
            // opens nothing, the second opens the gmg link, and the third shows Fuse's moregames
            // zone instead of the link.
            using (TestGame game = TestGame.Returning("sf_gmg_link=http://gmg.test/\nsf_ad_2=moregames:admob;lunapromo,#1;gmg,#1;fuse"))
            {
                Assert.DoesNotContain("opened:", game.Run("click ButtonMoreGames"));
                Assert.Contains("opened: http://gmg.test/", game.Run("click ButtonMoreGames"));
                Assert.DoesNotContain("moregames", FuseShownAds(game));
                Assert.DoesNotContain("opened:", game.Run("click ButtonMoreGames"));
                Assert.Contains("moregames", FuseShownAds(game));
            }
        }

        [Fact]
        public void APlacementsIntervalHoldsBackTheNextAd()
        {
            // |*20 holds the placement back for 20 seconds. A second click right away opens
            // nothing, and waiting alone opens nothing. A click after the wait opens the link
            // again.
            using (TestGame game = TestGame.Returning("sf_gmg_link=http://gmg.test/\nsf_ad_2=moregames:gmg|*20"))
            {
                Assert.Contains("opened:", game.Run("click ButtonMoreGames"));
                Assert.DoesNotContain("opened:", game.Run("click ButtonMoreGames"));
                Assert.DoesNotContain("opened:", game.Run("wait 20"));
                Assert.Contains("opened:", game.Run("click ButtonMoreGames"));
            }
        }

        [Fact]
        public void TheZoneDecidesTheRewardAndThePlacementTheCooldown()
        {
            // The earn_diamonds zone is pointed at earn_coins, and the placement gets a 5-second
            // cooldown.
            using (TestGame game = TestGame.Returning("sf_fuse_zone_earn_diamonds=earn_coins\nsf_ad_3=earn_diamonds:fuse,*5"))
            {
                game.Run("click ButtonShop");
                game.Run("click ButtonFreeVC");
                string screen = game.Run("click ButtonOK");
                // The reward follows the zone rather than the placement: 1000 + 250 coins gives
                // 1250, and no diamonds arrive.
                Assert.Contains("TextMoney=\"1250\" TextGears=\"0\"", screen);
                Assert.DoesNotContain("ButtonFreeVC", screen);

                game.Run("click ButtonBack");
                // Once the 5 seconds have passed, the shop offers the free video again.
                game.Run("wait 5");
                Assert.Contains("ButtonFreeVC", game.Run("click ButtonShop"));
            }
        }

        [Fact]
        public void AHouseAdIsFetchedShownAndClicked()
        {
            // ls serves a house ad. Opening it fetches the image and both beacons from the test
            // server, once each.
            using (TestGame game = TestGame.Returning("sf_ad_2=moregames:ls"))
            {
                string screen = game.Run("click ButtonMoreGames");
                Assert.Contains("overlay: adTexture AdBackground AdClose", screen);
                Assert.Equal(1, game.Server.Hits["/luna/ad1.png"]);
                Assert.Equal(1, game.Server.Hits["/luna/beacon1"]);
                Assert.Equal(1, game.Server.Hits["/luna/beacon2"]);

                // Clicking the picture opens the ad's click URL on the test server, and the
                // overlay is gone within 2 seconds.
                screen = game.Run("click adTexture");
                Assert.Contains("opened: " + game.Server.Url + "luna/click?ad=1", screen);
                Assert.DoesNotContain("overlay:", game.Run("wait 2"));

                // The next showing fetches the second ad's image. Closing that ad leaves no URL
                // opened.
                Assert.Contains("overlay:", game.Run("click ButtonMoreGames"));
                Assert.Equal(1, game.Server.Hits["/luna/ad2.gif"]);
                game.Run("click AdClose");
                screen = game.Run("wait 2");
                Assert.DoesNotContain("overlay:", screen);
                Assert.DoesNotContain("opened:", screen);
                Assert.Empty(game.Exceptions);
            }
        }
    }
}
