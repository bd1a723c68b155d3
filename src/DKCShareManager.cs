using MelriLor.Core;
using UnityEngine;

/// <summary>
/// Shares a collectable: its share frame is made under the sharing canvas, and the share camera
/// renders it into a texture of the image's size while the share is open, shown in the share popup. Sharing to a platform
/// captures that texture and hands the picture, title and message to SocialShareManager; ending
/// the share destroys the frame and releases the camera and its texture.
/// </summary>
public class DKCShareManager : MonoBehaviour
{
    [SerializeField]
    private Camera m_camera;

    [SerializeField]
    private Canvas m_sharingCanvas;

    [SerializeField]
    private MonsterShare m_monsterShareTemplate;

    [SerializeField]
    private int m_imageWidth = 1024;

    [SerializeField]
    private int m_imageHeight = 1024;

    /// <summary>
    /// Null while no share is open.
    /// </summary>
    public ShareObject CurrentShare { get; private set; }

    public Camera Camera
    {
        get { return m_camera; }
    }

    public Canvas SharingCanvas
    {
        get { return m_sharingCanvas; }
    }

    public void ShareCharacter(Defender defender)
    {
        var share = Instantiate(m_monsterShareTemplate, m_sharingCanvas.transform);
        share.gameObject.SetActive(true);
        m_sharingCanvas.gameObject.SetActive(true);
        m_camera.targetTexture = new RenderTexture(m_imageWidth, m_imageHeight, 24);
        m_camera.gameObject.SetActive(true);
        CurrentShare = share;
        share.Populate(defender);
        StartCoroutine(ShowSharePopup(share));
    }

    /// <summary>
    /// The share popup previews the share and offers the platforms.
    /// </summary>
    System.Collections.IEnumerator ShowSharePopup(ShareObject share)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return sceneManager.LoadPopupAysnc(PopupType.SocialShare);
        sceneManager.GetCurrentPopup<SocialSharePopup>().Initialize(share);
    }

    public void ShareToPlatform(ShareObject share, string platform)
    {
        share.CaptureScreen(m_camera.targetTexture);
        StartCoroutine(Singleton<SocialShareManager>.Instance.DoShare(share.Screenshot, platform, share.Title, share.Message));
    }

    public void EndShare()
    {
        if (CurrentShare != null)
        {
            Destroy(CurrentShare.gameObject);
        }
        CurrentShare = null;
        Destroy(m_camera.targetTexture);
        m_camera.targetTexture = null;
        m_camera.gameObject.SetActive(false);
        m_sharingCanvas.gameObject.SetActive(false);
    }
}
