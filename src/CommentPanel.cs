/*
 * Shows a confirm dialog for commenting: the OK button hands a callback to
 * welvabex.GaltaBex.openComment, and when that callback runs it posts the user id with type
 * "comment" to the URL built from AppConst.OfficalServerIP and AppConst.LookAds. CommentResult
 * parses the reply, copies gold and diamonds into GameDataManager on success, and then destroys
 * the panel whether or not parsing worked. Cancel instead closes the panel through a 0.3 s zoom
 * animation on the "back" child.
 */
using System.Collections.Generic;

using Game.Core.PanelAnimation;

using Game.Core.Download;

using Game.Core.GameData;

using Game.Core.Const;

using UnityEngine;

using LitJson;

using UnityEngine.UI;

public class CommentPanel : MonoBehaviour, IPanel
{
    public Button okbutton;

    public Button cancelBtn;

    public GameObject back_g;

    /// <summary>
    /// Finds the children by path and overwrites anything set on the public fields in the
    /// Inspector, so the prefab must contain back, back/okBtn and back/cancelBtn or this throws.
    /// </summary>
    void Awake()
    {
        back_g = transform.Find("back").gameObject;
        okbutton = transform.Find("back/okBtn").GetComponent<Button>();
        cancelBtn = transform.Find("back/cancelBtn").GetComponent<Button>();
        okbutton.onClick.AddListener(OkClick);
        cancelBtn.onClick.AddListener(CancelClick);
    }

    void OkClick()
    {
        //打开评论界面
        welvabex.OnJumpReturnCallback onCallback = delegate () {
            var param = new Dictionary<string,string>();
            param.Add("user_id",GameDataManager.Instance.UserId.ToString());
            param.Add("type","comment");
            DownloadManager.Instance.HttpPost(string.Format("{0}{1}",AppConst.OfficalServerIP,AppConst.LookAds),param,CommentResult);
        };
        welvabex.GaltaBex.openComment(onCallback);
    }

    void CommentResult(string _result)
    {
        try
        {
            JsonParent jsonparent = JsonMapper.ToObject<JsonParent>(_result);
            // Only code 0 reads the data; any other code leaves gold and diamonds as they were.
            if(jsonparent.code == 0)
            {
                Game.Module.Hall.VideoObj obj = JsonMapper.ToObject<Game.Module.Hall.VideoObj>(jsonparent.data.ToJson());
                GameDataManager.Instance.Gold = obj.user_gold;
                GameDataManager.Instance.Diamond = obj.user_diamonds;
            }
        }
        catch(System.Exception e)
        {
            LogFramework.LogController.Log(this,"错误 "+e);
        }
        Destroy(gameObject);
    }

    void CancelClick()
    {
        HidePanel();
    }

    public void HidePanel(bool destroyAfterAnimation = true)
    {
        PanelAnimationBase animation = new ZoomAnimation(back_g, this.gameObject, 0.3f);
        animation.PlayClose(true);
    }

    public void ShowPanel()
    {
        PanelAnimationBase animation = new ZoomAnimation(back_g, this.gameObject, 0.3f);
        animation.PlayOpen();
    }
}
