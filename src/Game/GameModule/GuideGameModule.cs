/*
 * Runs a scripted tutorial match in which the local player (index 0) always shoots at a target
 * player (index 1). ShowScene loads the guide UI, three scene prefabs and two players built from
 * the same prefab. A tween then pans the camera to the target at 0.3 s and back at 2 s, when the
 * first shot is armed and the first guide step is shown. Progress is tracked as a stage (guide_mu)
 * and a step within it (guide_num). Each landed weapon or weapon change advances a step, and each
 * landing arms the next shot after 1.5 s. The stage decides whether there is wind and which
 * buttons appear.
 */
using System;
using Game.Core.Event;
using System.Collections.Generic;
using UnityEngine;
using Game.Core;
using Game.Core.Canvas;
using Game.Core.Const;
using Game.Core.Config.TableData;
using Game.Core.GameData;
using Game.Core.Resource;
using LogFramework;
using Game.Module.Player;
using DG.Tweening;
using welvabex;

namespace Game.GameModule
{
    public class GuideGameModule : GameModuleSingleton<GuideGameModule>
    {
        /// <summary>
        /// Steps run 1..4 within each stage; ToNextStep rolls step 4 over to step 1 of the next
        /// stage.
        /// </summary>
        public int guide_mu = 1;
        public int guide_num = 1;
        private GuidePanel myGuidePanel;

        public GuideGameModule()
        {
            // Registered in the constructor, so each module instance subscribes once to scene
            // exit.
            EventBus.Instance.Register(EventID.SceneExit, OnSceneExit);
        }

        public override void ShowScene()
        {
            base.ShowScene();
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/GameGuidePanel",
                go =>
                {
                    UICanvasManager.Instance.ShowPanel(ref panel, go, UICanvasManager.PanelLayer.MainLayer,
                        UICanvasManager.PanelMode.Normal, false, false);
                    myGuidePanel = panel.GetComponent<GuidePanel>();
                });

            // The three scene prefabs are instantiated without keeping references; they are not
            // tracked here afterward.
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0", go =>
            {
                UnityEngine.Object.Instantiate(go);
            });
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0_1", go =>
            {
                UnityEngine.Object.Instantiate(go);
            });
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0_2", go =>
            {
                UnityEngine.Object.Instantiate(go);
            });

            player_gs = new GameObject[2];
            players = new PlayerRigController[2];
            player_rs = new PlayerRotate[2];
            for (var i = 0; i < 2; i++)
            {
                // Both sides use the same character prefab; they differ only in the data bound
                // below.
                var resource = string.Format("Prefabs/Players/{0}", "Hongfa");
                ResourcesManager.Instance.LoadAsset(resource, go =>
                {
                    player_gs[i] = UnityEngine.Object.Instantiate(go);
                    players[i] = player_gs[i].GetComponent<PlayerRigController>();
                    player_rs[i] = player_gs[i].GetComponent<PlayerRotate>();
                });
            }

            // players[0] gets true and allPersons[0], and players[1] gets false and allPersons[1];
            // the rest of the class treats index 0 as the shooter.
            players[0].SetMyDate(true,
                GameModuleDataManager.Instance.allPersons[0]);
            players[1].SetMyDate(false,
                GameModuleDataManager.Instance.allPersons[1]);

            // CameraFollow is added to the object named "Main Camera"; StartFollow and the
            // camera-size methods rely on this component.
            myCameraFollow = GameObject.Find("Main Camera").AddComponent<CameraFollow>();
            mainCamera = Camera.main;

            // Both callbacks sit on one sequence, so their times (0.3 s and 2 s) are measured from
            // this call.
            var _seq = DG.Tweening.DOTween.Sequence();
            _seq.InsertCallback(0.3f, () =>
            {
                StartFollow(player_gs[1].transform);
                players[1].PlayOneAnim(AnimationName.AnimName_Standby);
            }
            );

            _seq.InsertCallback(2f, () =>
            {
                StartFollow(player_gs[0].transform);
                // 回到自己后布置第一箭，显示第一步
                ToNextGame();
                ShowCurrentStep();
            }
            );
        }

        public void ShowStep1_3()
        {
            // The aim hint (stage 1, step 3) appears only during the first stage.
            if (guide_mu == 1)
            {
                myGuidePanel.ShowOneStep(1, 3);
            }
        }

        public void ShowCurrentStep()
        {
            myGuidePanel.ShowOneStep(guide_mu, guide_num);
        }

        public void ToNextStep()
        {
            // For example, stage 1 step 4 becomes step 5, which exceeds 4, so the guide moves to
            // stage 2 step 1.
            guide_num++;
            if (guide_num > 4)
            {
                guide_num = 1;
                guide_mu++;
            }
            myGuidePanel.ShowOneStep(guide_mu, guide_num);
        }

        public void HideTips()
        {
            myGuidePanel.HideTips();
        }
        
        public override void ToNextGame()
        {
            LogController.Log(this, "再来一箭");

            ClearWeaponSplit();
            attacking = false;

            // Stage 1 always has no wind; later stages pick a random wind.
            if (guide_mu == 1)
            {
                wind_type = 0;
            }
            else
            {
                // The integer Random.Range excludes its upper bound, so this gives -4..4, which
                // matches the five entries of Winds.
                wind_type =  UnityEngine.Random.Range(-4, 5);
            }

            // The local player is always the attacker in the tutorial, so CanUseWeaponSkill can
            // grant the skill once per shot.
            AttackUserId = players[0].userId;

            //准备下一局玩家发射
            players[0].PrepareForAttack(true);
            players[1].PrepareForBeAttack();
            StartFollow(player_gs[0].transform);
            ShowPlayerAndMeter();
        }

        private void ShowPlayerAndMeter()
        {
            //锁定对手
            var _right = 1;
            // The opponent index is fixed at 1, and the attacker index from AttackIndex is always
            // 0.
            anOtherPlayerPos = players[_right].transform.position;
            OnePlayerPos = players[AttackIndex()].transform.position;
            OnePlayerWeaponPos = players[AttackIndex()].CurWeaponPos();

            //更新界面上距离等标识
            myGuidePanel.SetMeter(_right, (int)PlayerDistance());
            myGuidePanel.ShowCurPlayer(AttackUserId.ToString(), wind_type);
            // The skill button appears from stage 3 and the weapon button from stage 4.
            myGuidePanel.ShowSkillBtn(guide_mu >= 3);
            myGuidePanel.ShowWeaponBtn(guide_mu >= 4);
            myGuidePanel.SetRound(true);
            
            //载入新武器
            myGuidePanel.ChangeWeaponResult(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
        }

        private int AttackIndex()
        {
            return 0;
        }

        private void OnSceneExit(EventParameters param)
        {
            // Killing all tweens also cancels a pending 1.5 s ToNextGame, so no shot is armed
            // after leaving.
            DOTween.KillAll(false);
            LyAds.closeAllBannerAd();
        }

        public override void ShowRound(bool _active)
        {

        }

        public override List<int> CurPlayerWeapons()
        {
            // The list holds the main weapon plus both other weapons, skipping 0 and duplicates,
            // and then drops the weapon in use. For example, main 1, a 2, b 1 with weapon 1 in use
            // gives [1, 2] and then [2].
            var _res = new List<int>();

            //可使用的武器列表
            _res.Add(GameDataManager.Instance.CurPerson().main_weapon_id);
            var _weapon = 0;
            _weapon = GameDataManager.Instance.CurPerson().other_weapon_a_id;
            if (_weapon != 0 && !_res.Contains(_weapon))
            {
                _res.Add(_weapon);
            }

            _weapon = GameDataManager.Instance.CurPerson().other_weapon_b_id;
            if (_weapon != 0 && !_res.Contains(_weapon))
            {
                _res.Add(_weapon);
            }

            _res.Remove(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
            return _res;
        }

        public override void SetAngleAndForce(float _angle, float _force)
        {
            ShowAngle = _angle;
            ShowForce = _force;
            OnePlayerWeaponPos = players[0].CurWeaponPos();
            // The player and weapon positions are converted to screen space so the panel can draw
            // the aim angle and force over them.
            myGuidePanel.ShowAngle(mainCamera.WorldToScreenPoint(players[0].transform.position),
                mainCamera.WorldToScreenPoint(OnePlayerWeaponPos), ShowAngle, ShowForce);
            // 第一关瞄准时提示松手发射，之后瞄准时收起提示
            if (guide_mu == 1)
            {
                ShowStep1_3();
            }
            else
            {
                HideTips();
            }
        }

        public override void LookatAnother(bool _isAttack)
        {
            // 武器落下：引导走下一步，再布置下一箭（回大厅时这一箭随场景退出取消）
            DOTween.Sequence().InsertCallback(1.5f, ToNextGame);
            // _isAttack is not read, so every landing advances the guide the same way.
            ToNextStep();
        }

        public override void ArrowOverTheScene()
        {
            // A weapon leaving the scene arms the next shot at once but does not advance the guide
            // step.
            ToNextGame();
        }

        public override void WeaponExplode(Vector3 _pos, int _weaponId)
        {
            // Only the target player reacts to an explosion here.
            players[1].WhenExplode(_pos, _weaponId);
        }

        public override void UseSkill()
        {
            // DisplaceSkill receives a random value from 0 to 999.
            players[0].DisplaceSkill(UnityEngine.Random.Range(0, 1000));
        }

        public override void HideAngle()
        {
            myGuidePanel.HideAngle();
            myGuidePanel.HideWeapon();
        }

        public override void ChangeWeapon(int _weapon_id)
        {
            // Storing the choice in allPersons[0] makes CurPlayerWeapons and ShowPlayerAndMeter
            // see the new weapon.
            GameModuleDataManager.Instance.allPersons[0].useWeaponId = _weapon_id;
            players[0].ChangeWeapon(_weapon_id);
            myGuidePanel.ChangeWeaponResult(_weapon_id);
            ToNextStep();
         }
    }
}
