// Stand-in for the game's players and their view: the local user (profile, event system, current body), the
// network user of a player's master, the master controller that feeds the player's input to the body, and the
// camera rig that follows a body unless a camera override takes it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class LocalUser
    {
        internal UserAchievementManager achievements;

        public UserProfile userProfile { get; } = new UserProfile();
        public NetworkUser currentNetworkUser { get; internal set; }
        public MPEventSystem eventSystem { get; internal set; }
        public CameraRigController cameraRigController { get; internal set; }
        public CharacterBody cachedBody { get; private set; }

        public event Action onBodyChanged;

        // A destroyed body reads as none, so losing the body is a change too.
        internal void RefreshBody()
        {
            CharacterBody body = currentNetworkUser ? currentNetworkUser.GetCurrentBody() : null;
            if (!body)
            {
                body = null;
            }
            if (ReferenceEquals(body, cachedBody))
            {
                return;
            }
            cachedBody = body;
            onBodyChanged?.Invoke();
        }
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> users = new List<LocalUser>();

        public static ReadOnlyCollection<LocalUser> readOnlyLocalUsersList { get; } = users.AsReadOnly();

        internal static void AddUser(LocalUser user) => users.Add(user);
    }

    public class NetworkUser : NetworkBehaviour
    {
        public LocalUser localUser { get; internal set; }
        public CharacterMaster master { get; internal set; }

        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    }

    // The host's input for one player, pushed to the body's input bank every frame as the game's controller does.
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;

        internal Vector3 moveVector;
        internal Vector3 aimDirection = Vector3.forward;
        internal bool jump;
        internal bool sprint;
        internal readonly bool[] skills = new bool[4];

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void Update()
        {
            CharacterMaster owner = master;
            CharacterBody body = owner ? owner.GetBody() : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank)
            {
                return;
            }
            bank.moveVector = moveVector;
            bank.aimDirection = aimDirection;
            bank.jump.PushState(jump);
            bank.sprint.PushState(sprint);
            bank.skill1.PushState(skills[0]);
            bank.skill2.PushState(skills[1]);
            bank.skill3.PushState(skills[2]);
            bank.skill4.PushState(skills[3]);
        }
    }

    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);

        bool IsUserLookAllowed(CameraRigController cameraRigController);

        bool IsUserControlAllowed(CameraRigController cameraRigController);

        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    // Nothing is drawn: the rig places its scene camera behind the target along its aim, or where an override
    // provider says.
    public class CameraRigController : MonoBehaviour
    {
        private const float followDistance = 6f;

        private static readonly List<CameraRigController> instances = new List<CameraRigController>();

        public static ReadOnlyCollection<CameraRigController> readOnlyInstancesList { get; } = instances.AsReadOnly();

        public GameObject target;
        public NetworkUser viewer;
        public Camera sceneCam;
        public CameraState currentCameraState = new CameraState { rotation = Quaternion.identity, fov = 60f };
        public bool enableFading = true;

        private ICameraStateProvider overrideCam;

        // A provider that is a destroyed Unity object no longer overrides anything.
        public bool hasOverride => overrideCam is UnityEngine.Object o ? (bool)o : overrideCam != null;

        private void OnEnable() => instances.Add(this);

        private void OnDisable() => instances.Remove(this);

        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            overrideCam = newOverrideCam;
        }

        public bool IsOverrideCam(ICameraStateProvider cameraStateProvider) => hasOverride && overrideCam == cameraStateProvider;

        private void LateUpdate()
        {
            if (hasOverride)
            {
                overrideCam.GetCameraState(this, ref currentCameraState);
            }
            else if (target)
            {
                CharacterBody body = target.GetComponent<CharacterBody>();
                InputBankTest bank = body ? body.inputBank : null;
                Vector3 aim = bank ? bank.aimDirection : target.transform.forward;
                Vector3 pivot = body ? body.aimOrigin : target.transform.position;
                currentCameraState.position = pivot - aim * followDistance;
                currentCameraState.rotation = Quaternion.LookRotation(aim);
                currentCameraState.fov = 60f;
            }
            if (sceneCam)
            {
                sceneCam.transform.SetPositionAndRotation(currentCameraState.position, currentCameraState.rotation);
                sceneCam.fieldOfView = currentCameraState.fov;
            }
        }
    }
}
