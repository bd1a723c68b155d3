/*
 * Exercises social sharing through GetSocial and the cloud-save conflict popup, with the m_server
 * fixture from ServerTests available. DKCShareManager builds a localised share and switches a
 * capture camera on and off, while SocialShareManager's DoShare coroutine performs the send and is
 * run to completion by the tests. Each test then checks the log lines and whether a picture file
 * was written under the run's save folder.
 */
using System;
using System.IO;
using System.Linq;
using MelriLor.CloudSave;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Sharing through GetSocial and the cloud conflict's profiles.
    /// </summary>
    public sealed class SocialTests : ServerTests
    {
        /// <summary>
        /// Drains the DoShare enumerator in one go, so the logging and any file writes have already
        /// happened when this returns; a null texture is passed straight through.
        /// </summary>
        static void Share(string provider, Texture2D texture)
        {
            var share = Singleton<SocialShareManager>.Instance.DoShare(texture, provider, "Look", "My dungeon");
            while (share.MoveNext())
            {
            }
        }

        [Fact]
        public void SharingAMonsterSendsItsPictureAsAPngThroughGetSocialThenEndingReleasesTheCamera()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 0.5");
                var manager = App.Get<DKCShareManager>();
                manager.ShareCharacter(App.Get<CharacterManager>().GetDefenderByStringId("imp"));
                var share = manager.CurrentShare;
                // The message fills the defender's name into the sharing template, and the camera
                // is switched on while a share is current.
                Assert.Equal("My Imp guards my dungeon. Dare to raid it?", share.Message);
                Assert.True(manager.Camera.gameObject.activeSelf);

                manager.ShareToPlatform(share, "facebook");
                // Exactly one png lands in the GetSocial folder; the logged app request carries
                // the message with the invite-link placeholder appended, and it fails because no
                // account is logged in.
                Assert.Single(Directory.GetFiles(Path.Combine(run.SaveFolder, "GetSocial"), "*.png"));
                Assert.Contains(run.Log, line => line.Contains("app request \"" + share.Message + "\n[APP_INVITE_URL]\": Not logged in"));
                Assert.Contains("GetSocial: invite through facebook failed: Not logged in", run.Log);

                manager.EndShare();
                Assert.Null(manager.CurrentShare);
                // Passing the share to Assert.False relies on its bool conversion, which must be
                // false once EndShare has ended it; the camera's target texture is released as
                // well.
                Assert.False(share);
                Assert.Null(manager.Camera.targetTexture);
                Assert.False(manager.Camera.gameObject.activeSelf);

                // After switching to German, the same call builds the title and message from the
                // German strings, with the defender's name translated too.
                run.Type("Localisation SetLanguage german");
                manager.ShareCharacter(App.Get<CharacterManager>().GetDefenderByStringId("imp"));
                Assert.Equal("Mein Verlies", manager.CurrentShare.Title);
                Assert.Equal("Mein Kobold bewacht mein Verlies. Wagst du einen Überfall?", manager.CurrentShare.Message);
            }
        }

        [Fact]
        public void MessengerInvitesCarryNoLinkAndAShareWithNoPictureWritesNoFile()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 0.5");
                Assert.Equal(new[] { "facebook", "facebookmessenger" }, Singleton<SocialShareManager>.Instance.ValidProviders);
                Share("facebookmessenger", null);
                // Unlike facebook, the messenger request holds only the message and no invite
                // link, and a null picture means the GetSocial folder is never created.
                Assert.Contains(run.Log, line => line.Contains("app request \"My dungeon\": Not logged in"));
                Assert.Contains("GetSocial: invite through facebookmessenger failed: Not logged in", run.Log);
                Assert.False(Directory.Exists(Path.Combine(run.SaveFolder, "GetSocial")));
            }
        }

        [Fact]
        public void OfflineGetSocialIsNotStartedAndASharedPictureGoesNowhereUntilTheGameIsOnline()
        {
            // Disposing the server and marking the network offline before the run starts must
            // leave GetSocial unavailable.
            m_server.Dispose();
            NetworkState.SetState(NetworkState.Status.Offline);
            using (var run = new GameRun())
            {
                var manager = Singleton<SocialShareManager>.Instance;
                Assert.False(manager.CheckGetSocialAvailable());
                Share("facebook", new Texture2D(8, 8, TextureFormat.RGB24, false));
                Assert.Contains("GetSocial not available :`(", run.Log);
                Assert.False(Directory.Exists(Path.Combine(run.SaveFolder, "GetSocial")));

                // Availability follows the network state at call time, so going online flips it
                // back without a restart.
                NetworkState.SetState(NetworkState.Status.Online);
                Assert.True(manager.CheckGetSocialAvailable());
            }
        }

        [Fact]
        public void TheCloudConflictPopupShowsBothSavesAndHandsTheChosenOneToTheCallback()
        {
            using (var run = new GameRun())
            {
                CloudProfile chosen = null, cloud = new CloudProfile(new DKCCloudSaveIdentifier(3725, 150, 1234567));
                // A conflict with no local profile; the callback records whichever profile the
                // popup hands back.
                App.Get<DKCCloudSaveHelper>().CurrentConflict = new DKCCloudSaveHelper.CloudConflict(null, cloud, p => chosen = p);
                run.Type("SceneTransitionManager ShowPopup CloudConflict", "wait 0.5");
                Func<string, string[]> texts = name => GameObject.Find(name).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
                // The CloudSave texts show the identifier's three values: the first through
                // TimeFormatter, the second as is, the third through NumberFormatter with 2; the
                // missing local save shows dashes.
                Assert.Equal(new[] { TimeFormatter.TimeToString(3725, 0), "150", NumberFormatter.NumberToString(1234567, 2) }, texts("CloudSave"));
                Assert.Equal(new[] { "--", "--", "--" }, texts("LocalSave"));

                run.Type("CloudConflictPopup SelectCloudSave", "CloudConflictPopup ConfirmSelection", "wait 0.5");
                // The callback must receive the very cloud instance that went into the conflict.
                Assert.Same(cloud, chosen);
            }
        }
    }
}
