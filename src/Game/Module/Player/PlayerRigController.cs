/*
 * Drives one 2D ragdoll fighter by switching it between Animator poses, an IK-driven aiming pose
 * and free physics. SetMyDate must run before Start, because Start plays a clip through
 * PlayOneAnim, which uses the weapon holder that only SetMyDate looks up. A turn runs from
 * PrepareForAttack or ChangeWeapon into a take-out clip and, after timed delays, the Rotate aiming
 * state; Archery then spawns a separate copy of the weapon prefab as the projectile. Hits come in
 * through StickArrow, WhenExplode and WhenLaser, which push the head, report damage to the current
 * game module and may end the game. Skills set public flags and spawn effects.
 */
using Game.GameModule;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Core.Music;
using Game.Core.Event;
using DG.Tweening;
using Game.Core.Const;
using Game.Core.Resource;
using Game.Core.Scene;
using System;
using Game.Core.GameData;
using LogFramework;

namespace Game.Module.Player
{
    /// <summary>
    /// 这个是绑定在角色上的脚本 总管理器，因为有两个角色，用实例table存储？
    /// </summary>
    public class PlayerRigController : MonoBehaviour
    {
                
        /// <summary>
        /// Bone anchors found by path in SetMyDate. Head, body and foot are the three points tested
        /// for blast range, and the weapon holder is where held and thrown weapons are placed.
        /// </summary>
        private Transform weaponPos_T;
        private Transform head_T;
        private Transform foot_T;
        private Transform body_T;

        /// <summary>
        /// 武器的位置，准备丢枪
        /// </summary>
        private Vector3 weaponLocalPos;
        /// <summary>
        /// Held weapon instance, parented under weaponPos_T. SetWeapon replaces it and PlayOneAnim
        /// toggles its visibility.
        /// </summary>
        private GameObject weapon_g;
        /// <summary>
        /// Copied from the player info in SetMyDate. PrepareForAttack writes it into the module's
        /// AttackUserId, and the trap and game-over paths pass it on.
        /// </summary>
        public long userId;
        private Animator myAnimator;
        /// <summary>
        /// Filled once in Start from every PlayerRigidbodyItem under this object. SetAllRigidbody
        /// and ResetItemsPos walk it in order.
        /// </summary>
        private List<PlayerRigidbodyItem> rigItems = new List<PlayerRigidbodyItem>();
        /// <summary>
        /// Four IK targets in a fixed order: left arm, right arm, left foot, right foot. The Rotate
        /// branch depends on this order when it turns the arms (0, 1) off and the feet (2, 3) on.
        /// </summary>
        private GameObject[] ik_gs;
        /// <summary>
        /// Local positions of the IK targets taken in Start, restored each time the state returns
        /// to Animation_All.
        /// </summary>
        private Vector3[] ik_poss;
        /// <summary>
        /// Sizes both IK arrays. Start fills exactly four slots by name, so changing this needs
        /// matching Find calls.
        /// </summary>
        private int ikNum = 4;
        private Transform myTransform;
        /// <summary>
        /// World position of the body bone captured by ReSetBodyPos just before the root is moved
        /// onto it.
        /// </summary>
        private Vector3 bodyPos;

        private Transform bodyTransform;
        private PlayerRotate myRotate;
        /// <summary>
        /// Rigidbody2D on the body bone. SetAllRigidbody simulates it only in Animation_None.
        /// </summary>
        private Rigidbody2D bodyRig;
        /// <summary>
        /// Arrows stuck in this body, oldest first. StickArrow keeps at most two.
        /// </summary>
        private Queue<GameObject> arrowOfBodys;
        /// <summary>
        /// Snapshot of the weapon holder's world position, taken in SetMyDate and after each
        /// ReSetBodyPos, unlike CurWeaponPos, which is live.
        /// </summary>
        private Vector3 arrowPos;
        private AnimationType curAnimType = AnimationType.Animation_All;

        
        /// <summary>
        /// Resource path of the current weapon prefab, built by SetWeapon and reused by both
        /// Archery overloads to load the projectile.
        /// </summary>
        private string weaponName;
        
        private int weaponId;

        private bool isLeft;
        public Vector3 ArrowPos{
            get {
                return arrowPos;
            }
        }
        public bool IsLeft{
            get {
                return isLeft;
            }
        }
        /// <summary>
        /// Last logical clip requested through PlayOneAnim(AnimationName). SetAnimaorState reads it
        /// to decide whether the weapon holder stays visible.
        /// </summary>
        private AnimationName curAnimationName;
        public PlayerInfo myPlayerInfo;
        public AnimationType CurAnimType{
            get {
                return curAnimType;
            }
        }

        /// <summary>
        /// Caches the IK targets, their rest positions, the Animator and the rigidbody parts, then
        /// starts a random standby clip.
        /// </summary>
        void Start() {

            myTransform = transform;
            arrowOfBodys = new Queue<GameObject>();
            ik_gs = new GameObject[ikNum];
            ik_poss = new Vector3[ikNum];
            // The child names must match the prefab. A missing child makes Find return null, and
            // .gameObject then throws.
            ik_gs[0] = myTransform.Find("L Arm Ik").gameObject;
            ik_gs[1] = myTransform.Find("R Arm Ik").gameObject;
            ik_gs[2] = myTransform.Find("L Foot Ik").gameObject;
            ik_gs[3] = myTransform.Find("R Foot Ik").gameObject;
            for (int i = 0; i < ikNum; i++)
            {
                ik_poss[i] = ik_gs[i].transform.localPosition;
            }
            
            myAnimator = GetComponent<Animator>();
            PlayerRigidbodyItem[] items = GetComponentsInChildren<PlayerRigidbodyItem>();

            foreach (var item in items)
            {
                rigItems.Add(item);
            }
            
            PlayOneAnim(AnimationName.AnimName_Standby);

        }

        /// <summary>
        /// One-time setup for a side. It looks up the bones, records the weapon holder's rest pose,
        /// sets facing and weapon, places the root at a start x on its side, sets HP from the
        /// persona table and renames the object.
        /// </summary>
        public void SetMyDate(bool _isLeft, GamePlayerInfo _info) {
            
            myTransform = transform;

            head_T = myTransform.Find("body bone/Head bone/head");
            
            bodyTransform = myTransform.Find("body bone");
            bodyRig = bodyTransform.GetComponent<Rigidbody2D>();
            
            foot_T = myTransform.Find("body bone/L Upper leg bone/L Leg bone/L Foot bone/foot");
            
            body_T = myTransform.Find("body bone/body");

            weaponPos_T = myTransform.Find("body bone/R Upper arm bone/R Arm bone/R Hand bone/hand/weapon");
            // 先把武器身上的位置记录下来
            weaponLocalPos = weaponPos_T.localPosition;
            arrowPos = weaponPos_T.position;

            myRotate = myTransform.GetComponent<PlayerRotate>();
            myPlayerInfo= myTransform.GetComponent<PlayerInfo>();
            
            isLeft = _isLeft;
            userId = _info.userId;

            if(myRotate==null){
                myRotate = GetComponent<PlayerRotate>();
            }
            myRotate.SetRight(_isLeft);
            
            SetWeapon( _info.useWeaponId);
            // Left side gets -1, so a left player starts at negative x and a right player at
            // positive x.
            int dir = _isLeft?-1:1;
            float xPos ;
            // In PVE, guide and PVP scenes the start x is a random float between min and max on
            // the player's side. For example, a range of 10..20 puts a left player somewhere in
            // -20..-10. Every other scene uses the fixed StartPositionReward distance.
            if(AppSceneManager.Instance.CurrentSceneType == SceneType.PVEGameScene || AppSceneManager.Instance.CurrentSceneType == SceneType.GuideScene|| AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene)
            {
                xPos = UnityEngine.Random.Range(AppConst.StartPosition_Min,AppConst.StartPosition_Max)*dir;
                
                LogFramework.LogController.Log(this,"随机得到的数值 "+xPos);
            }else{
                xPos = AppConst.StartPositionReward*dir;
                
            }
            
            myTransform.position = new Vector3(xPos,0,0);
            // X scale is -dir times playerScale, so the left player (dir -1) keeps a positive
            // scale and the right player is mirrored to face it.
            myTransform.localScale = new Vector3(-1*dir*AppConst.playerScale,AppConst.playerScale,1);
            
            // A userPersonId missing from personasDic throws KeyNotFoundException here, after
            // position and scale are already set.
            int hp = GameDataManager.Instance.personasDic[_info.userPersonId].persona_hp;
            myPlayerInfo.SetHp(hp);
            
            // The object name records the side, so log lines that print name show which player
            // logged them.
            if(_isLeft){
                myTransform.name = "left";
            }else{
                myTransform.name = "right";
            }
            LogFramework.LogController.Log(this,"我的userId  "+userId+"  "+name+"      position "+myTransform.position);
        }
    
        public Vector3 CurWeaponPos(){
            return weaponPos_T.position;
        }

        /// <summary>
        /// Updates weaponId and weaponName at once, then loads the prefab through
        /// ResourcesManager's callback. Inside the callback the old instance is destroyed, and 0.1
        /// s later the new one is created under the holder at local (-0.3, 0, 0) with identity
        /// rotation, unit scale and its tail off. Code that reads weaponName, such as Archery,
        /// therefore sees the new weapon before the held model changes.
        /// </summary>
        public void SetWeapon(int _weaponId)
        {
            LogFramework.LogController.Log(this,"切换武器 "+_weaponId);
            this.weaponId = _weaponId;

            weaponName = string.Format(string.Format("Prefabs/weapon/{0}",GameDataManager.Instance.weaponsDic[weaponId].weapon_file));
            Vector3 pos = new Vector3(-0.3f,0,0);
            ResourcesManager.Instance.LoadAsset(weaponName, (GameObject go) =>
            {
                if (weapon_g!=null)
                {
                    // 有这个物体则删除
                    Destroy(weapon_g);
                    LogFramework.LogController.Log(this,"先删除武器");
                }
                var seq  =DOTween.Sequence();
                        seq.InsertCallback(0.1f,()=>{
                            weapon_g = Instantiate(go);
                            weapon_g.transform.SetParent(weaponPos_T);
                            weapon_g.transform.localPosition=pos;
                            weapon_g.transform.localScale = Vector3.one;
                            weapon_g.transform.localRotation = Quaternion.identity;
                            // Every weapon prefab needs a PlayerArrow component, or this line
                            // throws inside the delayed callback.
                            weapon_g.GetComponent<PlayerArrow>().UseTail(false);
                        });
            });

           

        }
        void Update()
        {
            
        }

        #region 核心状态控制方法
        /// <summary>
        /// Passes the state to each rigidbody part, then lets the body rigidbody simulate only for
        /// Animation_None, which is the full ragdoll. Every other state freezes it.
        /// </summary>
        public void SetAllRigidbody(AnimationType _type)
        {
            int curNum = rigItems.Count;
            for (int i = 0; i < curNum; i++)
            {
                rigItems[i].SetMyState(_type);
            }

            
            if(_type == AnimationType.Animation_None){
                bodyRig.simulated = true;
            }else{
                bodyRig.simulated =false;
            }
        }
        /// <summary>
        /// Central pose switch. None means ragdoll: IK off, physics on, Animator off. Rotate means
        /// aiming: feet IK on, arm IK off, Animator off. All means animation: the body is
        /// re-anchored, IK is reset and the Animator is on. Static freezes the pose with IK and
        /// Animator off. Any other value only updates curAnimType and the holder's visibility.
        /// </summary>
        public void SetAnimaorState(AnimationType _type){

            curAnimType = _type;

            // The weapon holder is hidden, except while a take-out plays; the Rotate branch shows it.
            weaponPos_T.gameObject.SetActive(curAnimationName == AnimationName.AnimName_TakeOut);

            if (_type == AnimationType.Animation_None)
            {
                // 往后跳的时候，断开动画链接
                for (int i = 0; i < ikNum; i++)
                {
                    ik_gs[i].SetActive(false);
                }
                SetAllRigidbody(_type);
                myAnimator.enabled = false;
                
            }
            else if (_type == AnimationType.Animation_Rotate)
            {
                weaponPos_T.gameObject.SetActive(true);

                // SetWeapon parents the weapon at (-0.3, 0, 0). Aiming snaps it to the holder
                // origin.
                if(weapon_g!=null && weapon_g.transform.localPosition!=Vector3.zero){
                    weapon_g.transform.localPosition = Vector3.zero;
                }
                ik_gs[0].SetActive(false);
                ik_gs[1].SetActive(false);
                ik_gs[2].SetActive(true);
                ik_gs[3].SetActive(true);

                SetAllRigidbody(_type);
                myAnimator.enabled = false;
                // SetMyRound(true) runs only on the device whose local user is the module's
                // current attacker, so the defender's copy of this rig never enables it.
                if (Singleton<GameDataManager>.Instance.UserId == Singleton<GameModuleDataManager>.Instance.CurrentGameModule().AttackUserId)
                {
                    myRotate.SetMyRound(true);
                }
            }
            else if(_type == AnimationType.Animation_All)
            {
                // Re-anchoring must happen before the Animator is enabled, so clips start from
                // where physics left the body rather than from the old root.
                ReSetBodyPos();
                
                for (int i = 0; i < ikNum; i++)
                {
                    ik_gs[i].transform.localPosition=ik_poss[i];
                    ik_gs[i].SetActive(true);
                }
                
                myAnimator.enabled = true;
            }else if(_type == AnimationType.Animation_Static)
            {
                SetAllRigidbody(_type);
                for (int i = 0; i < ikNum; i++)
                {
                    {
                        ik_gs[i].SetActive(false);
                    }
                }
                myAnimator.enabled = false;
            }

        }

        #endregion
        #region 禁止使用播放状态
        /// <summary>
        /// Maps a logical animation to a clip name, sometimes at random, and forwards it to the
        /// string overload. It first hides the holder and the weapon, and only TakeOut shows them
        /// again. randomNum is 0 or 1, because the int form of Random.Range excludes its maximum.
        /// An enum value with no case only hides the weapon.
        /// </summary>
        public void PlayOneAnim(AnimationName _name, float _time = 0.2f)
        {
            string animName = string.Empty;
            curAnimationName = _name;
            
            weaponPos_T.gameObject.SetActive(false);
            if(weapon_g!=null){
                weapon_g.SetActive(false);
            }

            LogFramework.LogController.Log(this,name+string.Empty+ false);

            int randomNum = UnityEngine.Random.Range(0,2);

            switch (_name)
            {

                // Standby picks "standby" or "standby_1" with even odds and keeps the caller's
                // fade.
                case AnimationName.AnimName_Standby:
                    
                    if(randomNum == 0){
                        
                        PlayOneAnim("standby", _time);
                    }else{
                        PlayOneAnim("standby_1", _time);

                    }
                    break;
                // Shows the weapon, freezes the pose with Static, then after 0.1 s returns to All
                // and switches to the take-out clip with a zero-length fade. Weapon id 5 selects
                // the arrow version of the clip.
                case AnimationName.AnimName_TakeOut:
                    weaponPos_T.gameObject.SetActive(true);
                    if(weapon_g!=null){
                        weapon_g.SetActive(true);
                    }
                    LogFramework.LogController.Log(this,name+"  "+true);
                    SetAnimaorState(AnimationType.Animation_Static);
                    var seq  =DOTween.Sequence();
                        seq.InsertCallback(0.1f,()=>{
                            SetAnimaorState(AnimationType.Animation_All);
                            animName = "takeout";
                            if(WeaponIsArrow()){
                                animName = "takeoutarrow";
                            }
                            // 切换到框架动画，避免动画重置
                            PlayOneAnim(animName, 0);
                        });

                    
                    break;
                // Weapon id 5 selects "throwarrow". The string overload runs SetAnimaorState(All)
                // first, and the holder is hidden again afterwards.
                case AnimationName.AnimName_Throw:

                    animName = "throw";
                    if(WeaponIsArrow()){
                        animName = "throwarrow";
                    }
                    
                    PlayOneAnim(animName, _time);
                    weaponPos_T.gameObject.SetActive(false);
                    break;
                case AnimationName.AnimName_Survive:

                    // Rolls a fresh number in 0..3 to choose among four reaction clips with equal
                    // odds.
                    randomNum = UnityEngine.Random.Range(0,4);
                    if(randomNum == 0){
                        PlayOneAnim("fear", _time);
                    }else if(randomNum == 1){
                        PlayOneAnim("fear_1", _time);
                    }else if(randomNum == 2){
                        PlayOneAnim("angry", _time);
                    }else{
                        PlayOneAnim("angry_1", _time);

                    }
                    break;
                // StandUp, LastShot and Win ignore _time and always fade over 0.2.
                case AnimationName.AnimName_StandUp:
                    PlayOneAnim("relive_1",0.2f);
                    break;

                case AnimationName.AnimName_LastShot:
                    PlayOneAnim("lastshot",0.2f);
                    break;
                
                case AnimationName.AnimName_Win:
                    if(randomNum == 0){
                        PlayOneAnim("happyful",0.2f);
                    }else{
                        PlayOneAnim("happyful_1",0.2f);

                    }
                   
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 换了武器之后 自动进入随机旋转
        /// </summary>
        public void ChangeWeapon(int _id){
            
            // Swaps the weapon and plays the take-out. Invoke calls ChangeToRotateState by its
            // name string after 0.7 s, so renaming that method breaks this call without a compile
            // error.
            SetWeapon(_id);
            PlayOneAnim( AnimationName.AnimName_TakeOut,0.2f);
            
            Invoke("ChangeToRotateState",0.7f);
        }

        /// <summary>
        /// 准备进入瞄准状态
        /// </summary>
        public void PrepareForAttack(bool Attack = true)
        {
            
            // Set before any delay, so the Rotate branch's attacker check already sees this player
            // when ChangeToRotateState runs.
            Singleton<GameModuleDataManager>.Instance.CurrentGameModule().AttackUserId = userId;
            LogFramework.LogController.Log(this,name+"准备攻击"+ Singleton<GameModuleDataManager>.Instance.CurrentGameModule().AttackUserId);

            var seq  =DOTween.Sequence();
            // After 0.3 s the take-out starts, and 0.7 s after that the Rotate state begins, about
            // 1.0 s in total. If a PVP game has already ended, both steps are skipped.
            seq.InsertCallback(0.3f,()=>{
                if (AppSceneManager.Instance.CurrentSceneType ==SceneType.PVPGameScene &&
                    GameModuleSingleton<PVPGameModule>.Instance.curGameState==GameState.Game_End)
                {
                    return;
                }
                PlayOneAnim( AnimationName.AnimName_TakeOut,0.2f);
                Invoke("ChangeToRotateState",0.7f);

            });
            
        }

        /// <summary>
        /// 准备被攻击
        /// </summary>
        public void PrepareForBeAttack()
        {
            // Clears the attacked flag, turns off the round control, snaps to standby with no
            // fade, then freezes into Static 0.2 s later.
            attacked = false;
            myRotate.SetMyRound(false);
            PlayOneAnim("standby",0);
            
            Invoke("ChangeToStatic",0.2f);
        }

        /// <summary>
        /// Reached only through Invoke by name from PrepareForBeAttack.
        /// </summary>
        private void ChangeToStatic()
        {
            LogFramework.LogController.Log(this,"准备被打 "+ name);
            SetAnimaorState(AnimationType.Animation_Static);
        }

        private void ChangeToRelive()
        {
            PlayOneAnim( AnimationName.AnimName_Survive,0.2f);
        }


        /// <summary>
        /// Repeats the game-end check because it runs 0.7 s after being scheduled, and a PVP game
        /// may have ended in that time.
        /// </summary>
        private void ChangeToRotateState()
        {
            if (AppSceneManager.Instance.CurrentSceneType ==SceneType.PVPGameScene &&
                GameModuleSingleton<PVPGameModule>.Instance.curGameState==GameState.Game_End)
            {
                return;
            }
            
            // 对gameModule 层放了一个方法控制  瞄准圆环显示
            Singleton<GameModuleDataManager>.Instance.CurrentGameModule().ShowRound(true);
                
            // 从打开动画到随机动画
            SetAnimaorState(AnimationType.Animation_Rotate);
        }

        #region  IK 混合的时候，markTransform 状态改变
        /// <summary>
        /// Re-anchors the root after physics has moved the body. It cycles the rigidbody states,
        /// records the body's world position, moves the root to the body's x and the ground y below
        /// it, then zeroes the body's local offset and restores the weapon holder. For example,
        /// with the root at (0, 0) and the body fallen to (3.2, -1.5), the root moves to (3.2,
        /// groundY) and the body sits back on it.
        /// </summary>
        private void ReSetBodyPos(){
            
            SetAllRigidbody(AnimationType.Animation_None);
            SetAllRigidbody(AnimationType.Animation_All);
            bodyPos = bodyTransform.position;
            LogFramework.LogController.Log(this,"            "+bodyTransform.position);
            Vector3 curpos = myTransform.position;
            // 切换到框架动画模式的时候，根节点重新计算一下
            float yPos = GetBodyPos().y;
            myTransform.position = new Vector3(bodyPos.x , yPos,curpos.z);

           
            bodyTransform.localPosition = Vector3.zero;
            weaponPos_T.localPosition = weaponLocalPos;
            arrowPos =  weaponPos_T.position;
            LogFramework.LogController.Log(this,"重置之后，我的位置 "+transform.position+"          "+yPos);
        }

        /// <summary>
        /// Casts 30 units down from 10 above the body, so the search spans from +10 to -20 relative
        /// to it, against the layer mask 2048. A miss leaves hit.point at zero, so a real hit
        /// exactly at the origin is handled like a miss: both return the body's own position.
        /// </summary>
        private Vector3 GetBodyPos()
        {
            RaycastHit2D hit = Physics2D.Raycast(bodyTransform.position+ Vector3.up*10, Vector2.down,30, 2048);
            if (hit.point == Vector2.zero)
            {
                return bodyTransform.position;
            }
            return hit.point;
            
        }

        #endregion
        #region 也禁止使用播放
        /// <summary>
        /// Every clip request forces Animation_All first, so each call re-anchors the body and
        /// resets the IK. Animator.CrossFade takes a normalized transition duration, so _time is a
        /// fraction of the clip, not seconds, and 0 switches at once.
        /// </summary>
        public void PlayOneAnim(string _name, float _time = 0.2f){
            
            SetAnimaorState(AnimationType.Animation_All);
            LogFramework.LogController.Log(this,name+"播放动画 "+_name,ColorType.Cyan);
            myAnimator.CrossFade(_name,_time);
        }
        #endregion


        #region 关于重置身体 PlayerRigidbodyItem 未投入使用
        /// <summary>
        /// Calls ResetMyPos on each rigidbody part in list order.
        /// </summary>
        public void ResetItemsPos(){
            int curNum = rigItems.Count;
            for (int i = 0; i < curNum; i++)
            {
                rigItems[i].ResetMyPos();
            }
        }
        #endregion
        
        #region 射出武器
        /// <summary>
        /// Manual shot. It posts CloseGameTime, loads the weapon prefab again and spawns it at the
        /// holder's current world pose, separate from weapon_g. It then launches it with this side
        /// and the fury flag, has the module's camera follow it, plays the sound and starts the
        /// throw clip with a 0.1 fade.
        /// </summary>
        public void Archery(Vector3 curDirection,float _force){

            Singleton<EventBus>.Instance.Post(EventID.CloseGameTime);
            
            ResourcesManager.Instance.LoadAsset(weaponName, (GameObject go) =>
            {
                // 射出武器根据角度 得到初速度
                GameObject archeryStarGo = Instantiate(go,weaponPos_T.position,weaponPos_T.rotation);

                
                LogFramework.LogController.Log(this,"身体角度 "+bodyTransform.eulerAngles+"      方向  "+ curDirection);
                
                archeryStarGo.GetComponent<PlayerArrow>().StartFly(weaponId,curDirection,_force,isLeft,isFury);

                Singleton<GameModuleDataManager> .Instance.CurrentGameModule().StartFollow(archeryStarGo.transform);
                
                MusicManager.Instance.PlayFxSound("Audios/FxSounds/arrow");

                PlayOneAnim( AnimationName.AnimName_Throw,0.1f);
            });
        }
        /// <summary>
        /// Automatic shot. It runs the take-out, enters Rotate and turns toward curDirection at 0.5
        /// s, then fires at a random time in 0.5..1.5 s. Firing can therefore happen before, at or
        /// after the rotate step. This path passes false to StartFly in place of a force and the
        /// fury flag.
        /// </summary>
        public void Archery(Vector3 curDirection){

            Singleton<EventBus>.Instance.Post(EventID.CloseGameTime);
            PlayOneAnim( AnimationName.AnimName_TakeOut);
            
           Sequence seq  =DOTween.Sequence();
            float rand = UnityEngine.Random.Range(0.5f,1.5f);
            seq.InsertCallback(0.5f,()=>{
                SetAnimaorState( AnimationType.Animation_Rotate);
                myRotate.AutoRotate(curDirection);
            });
            
            seq.InsertCallback(rand,()=>{
                 // 射出武器根据角度 得到初速度
                
                ResourcesManager.Instance.LoadAsset(weaponName, (GameObject go) =>
                {
                    GameObject archeryStarGo = Instantiate(go,weaponPos_T.position,weaponPos_T.rotation);

                    archeryStarGo.GetComponent<PlayerArrow>().StartFly(weaponId,curDirection,false);
                    MusicManager.Instance.PlayFxSound("Audios/FxSounds/arrow");

                    Singleton<GameModuleDataManager> .Instance.CurrentGameModule().StartFollow(archeryStarGo.transform);
                
                    PlayOneAnim( AnimationName.AnimName_Throw,0.1f);
                });

               
        });

    }


        #endregion



        #region 被打到
        /// <summary>
        /// Turns off the arrow's tail and keeps only the two newest arrows. With two already stuck,
        /// the oldest is destroyed before the new one is queued. The hit is then reported through
        /// BeAttck.
        /// </summary>
        public void StickArrow(GameObject _arrow){
            PlayerArrow arrow = _arrow.GetComponent<PlayerArrow>();
            if(arrow!=null){
                arrow.UseTail(false);
            }

            if(arrowOfBodys.Count>=2){
                Destroy(arrowOfBodys.Dequeue());
            }
            arrowOfBodys.Enqueue(_arrow);
            // 我受击了
            BeAttck();
        }

        /// <summary>
        /// 被打了
        /// </summary>
        private void BeAttck(){

            // Both checks are independent. The PVE game is ended only when HP is exactly 0 while
            // in the last-game state, and then, whenever the module's splitNum is 0, the module's
            // LookatAnother(true) is also called.
            if(myPlayerInfo.Hp == 0&& AppSceneManager.Instance.CurrentSceneType == SceneType.PVEGameScene && GameModuleSingleton<PVEGameModule>.Instance.curGameState == GameState.Game_LastGame){
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().GameOver(userId);
            }
            if(Singleton<GameModuleDataManager>.Instance.CurrentGameModule().splitNum == 0){
                LogFramework.LogController.Log(this,"收集到足够数量");
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().LookatAnother(true);
            }
        }

        /// <summary>
        /// Latch that makes InTrap act only once, until Relive clears it through StandUpFromTrap.
        /// </summary>
        public bool IsInTrap = false;
        public void InTrap(){
            if (IsInTrap) return;
            
            LogFramework.LogController.Log(this, "掉进陷阱");
            IsInTrap = true;
            
            // The tip is shown only on the device whose local user is the current attacker.
            if (Singleton<GameModuleDataManager>.Instance.CurrentGameModule().AttackUserId == Singleton<GameDataManager>.Instance.UserId)
            {
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().myGameHpPanel.ShowTip("助推器");
            }
            
            // PVE scenes end through GameOver(-2). Every other scene, not only PVP, goes through
            // PVPGameModule.SendDeath(2, userId).
            if (AppSceneManager.Instance.CurrentSceneType ==SceneType.PVEGameScene)
            {
                GameModuleSingleton<PVEGameModule>.Instance.GameOver(-2);
            }
            else
            {
                GameModuleSingleton<PVPGameModule>.Instance.SendDeath(2,userId);
            }

        }

        /// <summary>
        /// Moves the body out of the trap first if needed, so PlayerInfo.Relive runs with the body
        /// back on the ground.
        /// </summary>
        public void Relive(){
            if(IsInTrap){
                StandUpFromTrap();
            }
            myPlayerInfo.Relive();
        }

        private void StandUpFromTrap()
        {
            // Casts down from 7 units to the right of and 10 above the head, in world x whatever
            // the facing, then puts the root on the hit point and re-centres the body bone.
            Vector3 rayPos = head_T.position+new Vector3(7,10,0);
            RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.down,30, 2048);
            myTransform.position = hit.point;
            bodyTransform.localPosition = Vector3.zero;
            IsInTrap=false;

        }
        
        /// <summary>
        /// Weapon id 5 selects the arrow versions of the take-out and throw clips.
        /// </summary>
        private bool WeaponIsArrow()
        {
            return weaponId ==5;
        }
        /// <summary>
        /// The comparison is strict, so a point exactly at the distance is out of range.
        /// </summary>
        private bool TheirDistanceRight(Vector3 _pos,Vector3 _otherPos,float _distance){
            return Vector3.Distance(_pos,_otherPos)<_distance;
        }

        /// <summary>
        /// Hits when the source is horizontally within the distance, strictly above the target, and
        /// less than 30 units above it. For example, distance 2, source (1, 10) and head (0, 5)
        /// give dx 1 &lt; 2, 10 &gt; 5 and a gap of 5 &lt; 30, which is a hit.
        /// </summary>
        private bool LaserDistanceRight(Vector3 _pos, Vector3 _otherPos, float _distance)
        {
            return Mathf.Abs(_pos.x - _otherPos.x) < _distance && _pos.y>_otherPos.y && _pos.y-_otherPos.y<30;
        }
        /// <summary>
        /// Table attack_value scaled by 0.01, so 80 becomes 0.8. WhenExplode and WhenLaser set it
        /// before BeExplode or TouchLaser read it.
        /// </summary>
        private float curAttackWalue;
        /// <summary>
        /// Uses the weapon's attack_type_value as the blast radius and counts a hit if the head,
        /// body or foot lies inside it. On a miss the meter is hidden and the view is handed back
        /// 0.5 s later.
        /// </summary>
        public void WhenExplode(Vector3 _pos, int _weaponId){
            
            // 得到伤害值和伤害距离

            float distance = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_type_value;
            curAttackWalue = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_value*0.01f;
            
            if (TheirDistanceRight(_pos,head_T.position,distance) ||
                TheirDistanceRight(_pos,body_T.position,distance) ||
                TheirDistanceRight(_pos,foot_T.position,distance)) {
                    // 受到了伤害

                    BeExplode(_pos);
            }else{
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().HideMeter();
                Invoke("DontExpldePeople",0.5f);
                // 放下焦点，回到自己身上
            }
        }

        /// <summary>
        /// Same flow as WhenExplode, but only the head is tested, with the vertical-beam rule.
        /// </summary>
        public void WhenLaser(Vector3 _pos, int _weaponId)
        {
            float distance = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_type_value;
            curAttackWalue = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_value*0.01f;

            if (LaserDistanceRight(_pos,head_T.position,distance))
            {
                LogFramework.LogController.Log(this,"激光打到了");
                TouchLaser(_pos);
            }
            else
            {
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().HideMeter();
                LogFramework.LogController.Log(this,"激光没打到");
                Invoke("DontExpldePeople",0.5f);
            }
        }

        /// <summary>
        /// Reached only through Invoke by name after a miss. It calls the module's
        /// LookatAnother(false).
        /// </summary>
        private void DontExpldePeople(){
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().LookatAnother(false);

        }
        /// <summary>
        /// Pushes the body away from the blast, right and up when the blast is left of the head,
        /// otherwise left and up, after switching to ragdoll. Damage is HeadHarm × (1 + ShowAngle ×
        /// ShowForce × 0.01) × curAttackWalue, truncated by the int cast. For example, 10 × (1 + 45
        /// × 50 × 0.01) × 0.8 = 10 × 23.5 × 0.8 = 188.
        /// </summary>
        private void BeExplode( Vector3 _pos){
            
            
            
            Vector3 directionTo = Vector3.zero;
            if((_pos-head_T.position).x<0){
                directionTo = new Vector3(1,1,0);
            }else{
                directionTo =new Vector3(-1,1,0);
            }

            SetAllRigidbody(AnimationType.Animation_None );
            float hitHp = AppConst.HeadHarm *(1 +Singleton<GameModuleDataManager>.Instance.CurrentGameModule(). ShowAngle*Singleton<GameModuleDataManager>.Instance.CurrentGameModule().ShowForce*0.01f)*curAttackWalue;
            Singleton<GameModuleDataManager>.Instance.CurrentGameModule().LoseHp((int)hitHp);

            // The direction is not normalized, so the impulse size is MaxExplodeForce × 10 × √2.
            Vector3 direction = directionTo * AppConst.MaxExplodeForce*10;
            
            
            // Only the head rigidbody gets the impulse. The other parts move through whatever
            // links them to it.
            head_T.GetComponent<Rigidbody2D>().AddForce(direction,ForceMode2D.Impulse);
            
            Singleton<GameModuleDataManager>.Instance.CurrentGameModule().StartFollow(transform);
            
            LogFramework.LogController.Log(this,"爆炸完毕"+Singleton<GameModuleDataManager>.Instance.CurrentGameModule(). splitNum+"   "+direction);
            BeAttck();
        }
        /// <summary>
        /// Same push as BeExplode, applied at once. Damage is computed now, but applied after 1 s
        /// together with the camera follow and BeAttck.
        /// </summary>
        private void TouchLaser(Vector3 _pos){
            Vector3 directionTo = Vector3.zero;
            if((_pos-head_T.position).x<0){
                directionTo = new Vector3(1,1,0);
            }else{
                directionTo =new Vector3(-1,1,0);
            }
            SetAllRigidbody(AnimationType.Animation_None );
            float hitHp = AppConst.HeadHarm *(1 +Singleton<GameModuleDataManager>.Instance.CurrentGameModule(). ShowAngle*Singleton<GameModuleDataManager>.Instance.CurrentGameModule().ShowForce*0.01f)*curAttackWalue;
            Vector3 direction = directionTo * AppConst.MaxExplodeForce*10;

            head_T.GetComponent<Rigidbody2D>().AddForce(direction,ForceMode2D.Impulse);
            
            var seq  =DOTween.Sequence();
            seq.InsertCallback(1,()=>{
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().LoseHp((int) hitHp);

                
                Singleton<GameModuleDataManager>.Instance.CurrentGameModule().StartFollow(this.transform);
                LogFramework.LogController.Log(this,"激光完毕"+Singleton<GameModuleDataManager>.Instance.CurrentGameModule(). splitNum+"   "+direction);
                BeAttck();

            });
        }

        #endregion

        #region bool状态记录 isFury
        /// <summary>
        /// Cleared by PrepareForBeAttack.
        /// </summary>
        public bool attacked;

        /// <summary>
        /// Set by FurySkill and cleared by LoseFury. The manual Archery passes it to the
        /// projectile.
        /// </summary>
        public bool isFury;

        public bool isShield;

        /// <summary>
        /// Set by every UseSkill call, even for an unknown id.
        /// </summary>
        public bool useSkill;

        /// <summary>
        /// Shield visual that stays in the scene. ShieldSkill replaces it and LoseShield destroys
        /// it.
        /// </summary>
        private GameObject shield_g;
        #endregion

        #region 技能类型

        /// <summary>
        /// 启用道具
        /// </summary>
        /// <param name="_skill"></param>
        /// <param name="value"></param>
        public void UseSkill(int _skill,int value = 50)
        {
            // Plays a sound chosen by skill id, then dispatches: 1 displaces with value as the
            // random seed, 2 heals by the skill table's effect_value, 3 sets fury and 4 raises a
            // shield. Any other id only logs a warning.
            useSkill = true;
            MusicManager.Instance.PlayFxSound("Audios/FxSounds/skill/"+_skill);
            switch (_skill)
            {
                case 1:
                    DisplaceSkill(value);
                    break;
                case 2:
                    CureSkill(GameDataManager.Instance.skillDic[_skill].effect_value);
                    break;
                case 3:
                    FurySkill();
                    break;
                case 4:
                    ShieldSkill();
                    break;
                default:
                    LogFramework.LogController.LogWorning(this, "根本找不到技能 " + _skill);
                    break;
            }
        }
        /// <summary>
        /// 给个映射值收因数，方便仍无道具
        /// </summary>
        /// <param name="_seed"></param>
        public void DisplaceSkill(int _seed)
        {
            // Teleports along this player's side of the field. Re-seeding Unity's global Random
            // with _seed makes the target repeatable for the same seed and side, and it also
            // resets the sequence for every later Random call.
            LogFramework.LogController.Log(this, "闪现",ColorType.Purple);
        
                CreateEffect("Prefabs/effect/skill/shanxian");

                float dir = -1;
                if (!IsLeft)
                {
                    dir = 1;
                }

                UnityEngine.Random.InitState(_seed);
                // The target is on the player's own side: negative for left, positive for right,
                // with magnitude between DisPlace_Min and DisPlace_Max.
                var ranPos = dir * UnityEngine.Random.Range(AppConst.DisPlace_Min, AppConst.DisPlace_Max);
                int curSate = 0;
                // A target closer than DisPlaceMinDistance to the current x is nudged by that
                // distance in a random direction, and flipped to the other direction if the nudge
                // leaves the side's range. For example, right side, current x 10, target 9,
                // minimum 3 and roll 0 give 9 + 3 = 12.
                if (Mathf.Abs(ranPos - transform.position.x) < AppConst.DisPlaceMinDistance)
                {
                    // 生成随机数
                    curSate = UnityEngine.Random.Range(0, 2);
                    //0 代表正确的方向
                    if (curSate == 0)
                    {
                        ranPos += AppConst.DisPlaceMinDistance;
                        // 判断是否超出区域位移失败
                        if (ranPos > AppConst.DisPlace_Max && !IsLeft || ranPos > AppConst.DisPlace_Min * -1 && IsLeft)
                        {
                            ranPos -= AppConst.DisPlaceMinDistance * 2;
                        }
                    }
                    else
                    {
                        ranPos -= AppConst.DisPlaceMinDistance;
                        if (ranPos < AppConst.DisPlace_Max * -1 && IsLeft || ranPos < AppConst.DisPlace_Min && !IsLeft)
                        {
                            ranPos += AppConst.DisPlaceMinDistance * 2;
                        }
                    }
                }

                // The ray starts at y = 20 and reaches 30 units down, covering y from 20 to -10.
                Vector3 rayPos = new Vector3(ranPos, 20, 0);
                // The player is hidden while the effect plays. The DOTween callback is not tied to
                // this component, so it still fires 0.3 s later.
                gameObject.SetActive(false);
                var seq  =DOTween.Sequence();
                seq.InsertCallback(0.3f,()=>{
                    Displace(rayPos);

                    CreateEffect("Prefabs/effect/skill/shanxian_1");
                    Singleton<GameModuleDataManager>.Instance.CurrentGameModule().ShowMyMeter();

                    // 当场景是PVE特有的
                    
                    if (GameDataManager.Instance.curGameType==GameType.Game_PVE)
                    {
                        GameModuleSingleton<PVEGameModule>.Instance.ShowTheBestAngle();
                    }
                });
        }

        private void Displace(Vector3 rayPos)
        {
            // On a miss Displace returns before re-activating the object. On a hit the root lands
            // on the ground point.
            RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.down,30, 2048);
                    if (hit.point == Vector2.zero)
                    {
                        LogFramework.LogController.LogWorning(this,"位移失败");
                        return;
                    }
                    myTransform.position = hit.point;
                    gameObject.SetActive(true);
        }

        public void CureSkill(int _hp)
        {
                LogFramework.LogController.Log(this, "治疗"+_hp,ColorType.Purple);

            // Heals by passing a negated value to BeHit, so 30 becomes BeHit(-30).
            myPlayerInfo.BeHit(_hp * -1);
            LogFramework.LogController.Log(this,string.Format("当前生命值{0},最大生命值{1} ",myPlayerInfo.Hp,myPlayerInfo.MaxHp));
                CreateEffect("Prefabs/effect/skill/cure");

        }

        public void FurySkill()
        {
            // Read by the manual Archery overload when it launches the projectile.
            isFury = true;
            LogFramework.LogController.Log(this, "狂暴",ColorType.Purple);
            CreateEffect("Prefabs/effect/skill/power_up");
        }

        public void LoseFury()
        {
            // Only clears an active flag, so calling this with fury off does nothing.
            if (isFury)
            {
                isFury = false;
            }
        }

        /// <summary>
        /// Raises the flag, plays a burst effect and replaces the shield visual. The visual loads
        /// asynchronously at the current position and is not parented, so it stays where it was
        /// spawned.
        /// </summary>
        public void ShieldSkill(){
            LogFramework.LogController.Log(this, "护盾",ColorType.Purple);
            isShield = true;
            CreateEffect("Prefabs/effect/skill/hudun");

            if (shield_g!=null)
            {
                Destroy(shield_g);
            }
            ResourcesManager.Instance.LoadAsset("Prefabs/effect/skill/hudun_1", (GameObject go) =>
            {
                shield_g =Instantiate(go,transform.position,Quaternion.identity);
            });

        }
        public void LoseShield(){
            // Acts only while a shield is up, so the closing effect cannot play twice.
            if(isShield){
                isShield = false;
                LogFramework.LogController.Log(this, "护盾消失");
                CreateEffect("Prefabs/effect/skill/hudun_2");

                Destroy(shield_g);
            }

        }

        private void ShowLastFight()
        {
            // Spawns the effect at the player's current position.
            ResourcesManager.Instance.LoadAsset("Prefabs/effect/last_hit_yan", (GameObject go) =>
            {
                Instantiate(go,transform.position,Quaternion.identity);
            });
        }
        /// <summary>
        /// Loads and spawns an effect at the current position with no parent and keeps no
        /// reference, so nothing in this class removes it.
        /// </summary>
        private void CreateEffect(string fileName)
        {
            ResourcesManager.Instance.LoadAsset(fileName, (GameObject go) =>
            {
                Instantiate(go,transform.position,Quaternion.identity);
            });
        }
        #endregion
    }
}
