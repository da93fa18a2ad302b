/*
 * Drives a player built on a CharacterController: it reads input every frame, cycles through a
 * first-person view and two third-person views, and moves the body either on the ground under
 * gravity with jumps or freely in fly mode. It also sets two animator bools and plays footstep,
 * jump and landing clips chosen by the tag of the collider underfoot. Update calls its steps in a
 * fixed order: input first so each handler sees this frame's values, movement before camera
 * placement and footsteps, which read the moved position and isGrounded. Pitch is kept in
 * xRotation, which mouse look, mode switches and loading all share. Position and rotations can be
 * captured into PlayerData and restored, and a SaveLoadManager found at start is asked to save on
 * quit.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class FirstPersonController : MonoBehaviour
{
    [Header("Movement Settings")]
    public float walkSpeed = 5f;
    public float runSpeed = 10f;
    public float jumpHeight = 2f;
    /// <summary>
    /// The jump formula needs this to be negative: with jumpHeight 2 and -9.81 the launch speed is
    /// sqrt(2 * -2 * -9.81) ≈ 6.26.
    /// </summary>
    public float gravity = -9.81f;
    
    [Header("Look Settings")]
    public float mouseSensitivity = 100f;
    public float maxLookAngle = 90f;
    public Transform playerCamera;
    
    [Header("Ground Detection")]
    public Transform groundCheck;
    public float groundDistance = 0.4f;
    public LayerMask groundMask;
    
    [Header("Third Person Camera")]
    public float thirdPersonDistance = 5f;
    public float thirdPersonHeight = 2f;
    public float thirdPersonHeightMin = 0.5f;
    public float thirdPersonHeightMax = 4f;
    public float thirdPersonHeightSensitivity = 2f;
    /// <summary>
    /// -1 sets every bit, so by default the camera collides with all layers.
    /// </summary>
    public LayerMask cameraCollisionMask = -1;
    public Transform cameraHolder;
    
    [Header("Fly Mode")]
    public bool enableFlyMode = false;
    public float flySpeed = 8f;
    
    [Header("Footstep Sounds")]
    public System.Collections.Generic.List<MaterialFootstepMapping> materialFootstepMappings = new System.Collections.Generic.List<MaterialFootstepMapping>();
    public FootstepSoundCollection defaultFootstepSounds;
    public float walkStepInterval = 0.5f;
    public float runStepInterval = 0.3f;
    public float jumpSoundVolume = 1f;
    public float landSoundVolume = 1f;
    /// <summary>
    /// Holds the tag of the last ground hit; it falls back to Unity's default tag when nothing is
    /// below.
    /// </summary>
    private string currentGroundTag = "Untagged";
    
    private CharacterController controller;
    private Animator animator;
    private AudioSource audioSource;
    /// <summary>
    /// Only the y component is used. Horizontal motion is applied separately each frame and is not
    /// stored.
    /// </summary>
    private Vector3 velocity;
    private bool isGrounded;
    private bool wasGrounded;
    /// <summary>
    /// Holds pitch in degrees. It tilts the camera in first person and the camera holder in third
    /// person.
    /// </summary>
    private float xRotation = 0f;
    private CameraMode currentCameraMode = CameraMode.FirstPerson;
    private Vector3 firstPersonCameraLocalPos;
    private Quaternion firstPersonCameraLocalRot;
    /// <summary>
    /// Kept positive and eased toward the collision-limited distance. The sign for front or back is
    /// applied when the camera is placed.
    /// </summary>
    private float currentCameraDistance;
    private float currentCameraHeight;
    
    private float horizontalInput;
    private float verticalInput;
    private float mouseX;
    private float mouseY;
    private bool jumpInput = false;
    private bool runInput = false;
    private bool toggleCameraInput = false;
    private bool toggleFlyInput = false;
    private bool isFlying = false;
    private int isWalkingParamHash;
    private int isRunningParamHash;
    private SaveLoadManager saveLoadManager;
    private float stepTimer = 0f;
    
    /// <summary>
    /// Pressing V steps through these in declaration order and wraps back to first person.
    /// </summary>
    private enum CameraMode
    {
        FirstPerson,
        ThirdPersonBack,
        ThirdPersonFront
    }
    
    void Start()
    {
        controller = GetComponent<CharacterController>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        
        isWalkingParamHash = Animator.StringToHash("IsWalking");
        isRunningParamHash = Animator.StringToHash("IsRunning");
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        
        if (playerCamera == null)
        {
            // This requires a Camera somewhere under the player when none is assigned.
            playerCamera = GetComponentInChildren<Camera>().transform;
        }
        
        if (cameraHolder == null)
        {
            // The holder is created at eye height 1.6 and the camera is reparented under it, so
            // third-person tilt can rotate the holder while the camera orbits. An assigned holder
            // is used as is.
            GameObject holder = new GameObject("CameraHolder");
            holder.transform.SetParent(transform);
            holder.transform.localPosition = new Vector3(0, 1.6f, 0);
            cameraHolder = holder.transform;
            
            playerCamera.SetParent(cameraHolder);
            playerCamera.localPosition = Vector3.zero;
            playerCamera.localRotation = Quaternion.identity;
        }
        
        // The snapshot is taken after any reparenting, so returning to first person restores these
        // local values.
        firstPersonCameraLocalPos = playerCamera.localPosition;
        firstPersonCameraLocalRot = playerCamera.localRotation;
        
        if (groundCheck == null)
        {
            GameObject check = new GameObject("GroundCheck");
            check.transform.SetParent(transform);
            // The default ground probe sits one unit below the player's origin.
            check.transform.localPosition = new Vector3(0, -1f, 0);
            groundCheck = check.transform;
        }
        
        InitializeCamera();
        // Whether the player starts flying comes from the inspector; B toggles it later.
        isFlying = enableFlyMode;
        
        // If no manager exists this stays null, and the save on quit is skipped.
        saveLoadManager = FindObjectOfType<SaveLoadManager>();
        
        InitializeFootstepSystem();
    }
    
    void InitializeCamera()
    {
        currentCameraDistance = thirdPersonDistance;
        currentCameraHeight = thirdPersonHeight;
        // SwitchToCameraMode also calls UpdateCameraPosition, which returns at once in first
        // person.
        SwitchToCameraMode(CameraMode.FirstPerson);
    }
    
    void InitializeFootstepSystem()
    {
        if (audioSource == null)
        {
            // The fallback source is fully 3D with logarithmic falloff out to 20 units.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 1f;
            audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
            audioSource.maxDistance = 20f;
        }
        
        if (defaultFootstepSounds == null)
        {
            // A freshly created collection has no clip arrays, so every play method returns early
            // and the player stays silent until clips are assigned.
            defaultFootstepSounds = ScriptableObject.CreateInstance<FootstepSoundCollection>();
        }
    }
    
    void Update()
    {
        if (!enabled)
        {
            return;
        }
        
        GetInput();
        HandleCameraToggle();
        HandleFlyToggle();
        HandleMouseLook();
        HandleCameraHeight();
        HandleMovement();
        UpdateCameraPosition();
        UpdateAnimations();
        UpdateFootsteps();
    }
    
    void GetInput()
    {
        if (!enabled)
        {
            return;
        }
        
        horizontalInput = Input.GetAxis("Horizontal");
        verticalInput = Input.GetAxis("Vertical");
        // For example, an axis value of 0.5 at 60 fps gives 0.5 * 100 / 60 ≈ 0.83 degrees this
        // frame.
        mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
        mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;
        // The Down variants are true only on the frame of the press, so the handlers later in this
        // same Update act on them exactly once.
        jumpInput = Input.GetButtonDown("Jump");
        runInput = Input.GetKey(KeyCode.LeftShift);
        toggleCameraInput = Input.GetKeyDown(KeyCode.V);
        toggleFlyInput = Input.GetKeyDown(KeyCode.B);
    }
    
    void HandleCameraToggle()
    {
        if (toggleCameraInput)
        {
            switch (currentCameraMode)
            {
                case CameraMode.FirstPerson:
                    SwitchToCameraMode(CameraMode.ThirdPersonBack);
                    break;
                case CameraMode.ThirdPersonBack:
                    SwitchToCameraMode(CameraMode.ThirdPersonFront);
                    break;
                case CameraMode.ThirdPersonFront:
                    SwitchToCameraMode(CameraMode.FirstPerson);
                    break;
            }
        }
    }
    
    void HandleFlyToggle()
    {
        if (toggleFlyInput)
        {
            isFlying = !isFlying;
            // Vertical speed is cleared both ways: leaving flight starts the fall from rest, and
            // entering it drops any built-up fall speed.
            velocity.y = 0;
            Debug.Log($"Fly mode: {(isFlying ? "ON" : "OFF")}");
        }
    }
    
    void HandleCameraHeight()
    {
        if (currentCameraMode != CameraMode.FirstPerson)
        {
            // In third person, vertical mouse movement changes camera height instead of pitch. For
            // example, height 2, mouseY 0.5 and sensitivity 2 give 1, which the clamp keeps
            // between 0.5 and 4.
            currentCameraHeight -= mouseY * thirdPersonHeightSensitivity;
            currentCameraHeight = Mathf.Clamp(currentCameraHeight, thirdPersonHeightMin, thirdPersonHeightMax);
        }
    }
    
    void SwitchToCameraMode(CameraMode newMode)
    {
        currentCameraMode = newMode;
        
        switch (newMode)
        {
            case CameraMode.FirstPerson:
                playerCamera.localPosition = firstPersonCameraLocalPos;
                playerCamera.localRotation = firstPersonCameraLocalRot;
                // First person always starts level.
                xRotation = 0f;
                cameraHolder.localRotation = Quaternion.identity;
                break;
                
            case CameraMode.ThirdPersonBack:
                // Both third-person modes use a fixed 15-degree holder tilt, and mouse look keeps
                // it unchanged while in these modes.
                xRotation = 15f;
                cameraHolder.localRotation = Quaternion.Euler(xRotation, 0, 0);
                break;
                
            case CameraMode.ThirdPersonFront:
                xRotation = 15f;
                cameraHolder.localRotation = Quaternion.Euler(xRotation, 0, 0);
                break;
        }
        
        UpdateCameraPosition();
    }
    
    void HandleMouseLook()
    {
        if (currentCameraMode == CameraMode.FirstPerson)
        {
            // Subtracting makes moving the mouse up pitch the view up; the clamp stops it flipping
            // past straight up or down.
            xRotation -= mouseY;
            xRotation = Mathf.Clamp(xRotation, -maxLookAngle, maxLookAngle);
            
            playerCamera.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
            // Yaw turns the whole body, so the movement in HandleGroundMovement follows the view.
            transform.Rotate(Vector3.up * mouseX);
        }
        else
        {
            transform.Rotate(Vector3.up * mouseX);
            cameraHolder.localRotation = Quaternion.Euler(xRotation, 0, 0);
        }
    }
    
    void UpdateCameraPosition()
    {
        if (currentCameraMode == CameraMode.FirstPerson)
        {
            return;
        }
        
        Vector3 desiredCameraPos;
        
        if (currentCameraMode == CameraMode.ThirdPersonBack)
        {
            desiredCameraPos = new Vector3(0, currentCameraHeight, -currentCameraDistance);
        }
        else
        {
            desiredCameraPos = new Vector3(0, currentCameraHeight, currentCameraDistance);
        }
        
        RaycastHit hit;
        // This is the world-space direction from the holder toward the unobstructed camera spot,
        // used as the sweep direction.
        Vector3 directionToCamera = (cameraHolder.TransformPoint(desiredCameraPos) - cameraHolder.position).normalized;
        
        float actualDistance = thirdPersonDistance;
        
        // A sphere of radius 0.3 is swept from the holder; a hit keeps the camera 0.2 short of it,
        // but no closer than 0.5. A hit at 3 gives 2.8, and a hit at 0.4 gives 0.5.
        if (Physics.SphereCast(cameraHolder.position, 0.3f, directionToCamera, out hit, thirdPersonDistance, cameraCollisionMask))
        {
            actualDistance = Mathf.Max(0.5f, hit.distance - 0.2f);
        }
        
        if (currentCameraMode == CameraMode.ThirdPersonFront)
        {
            actualDistance = -actualDistance;
        }
        
        // A factor of deltaTime * 10 closes about a sixth of the gap per frame at 60 fps, so the
        // camera eases in and out instead of snapping.
        currentCameraDistance = Mathf.Lerp(currentCameraDistance, Mathf.Abs(actualDistance), Time.deltaTime * 10f);
        
        Vector3 finalCameraPos;
        if (currentCameraMode == CameraMode.ThirdPersonBack)
        {
            finalCameraPos = new Vector3(0, currentCameraHeight, -currentCameraDistance);
        }
        else
        {
            finalCameraPos = new Vector3(0, currentCameraHeight, currentCameraDistance);
        }
        
        playerCamera.localPosition = finalCameraPos;
        
        // The camera aims at a point half its own height above the player's origin.
        Vector3 targetLookPoint = transform.position + Vector3.up * (currentCameraHeight * 0.5f);
        playerCamera.LookAt(targetLookPoint);
    }
    
    void HandleMovement()
    {
        if (isFlying)
        {
            HandleFlyingMovement();
            return;
        }
        
        HandleGroundMovement();
    }
    
    void HandleGroundMovement()
    {
        // The previous frame's result is kept so that a landing is detected only on the frame
        // isGrounded turns from false to true.
        wasGrounded = isGrounded;
        isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, groundMask);
        
        if (isGrounded && !wasGrounded)
        {
            PlayLandSound();
        }
        
        if (isGrounded && velocity.y < 0)
        {
            // A small downward speed instead of zero keeps the body pressed onto the ground while
            // fall speed stops building up.
            velocity.y = -2f;
        }
        
        Vector3 move = transform.right * horizontalInput + transform.forward * verticalInput;
        float currentSpeed = runInput ? runSpeed : walkSpeed;
        controller.Move(move * currentSpeed * Time.deltaTime);
        
        if (jumpInput && isGrounded)
        {
            // This is v = sqrt(2gh), the speed that reaches a peak of jumpHeight under the set
            // gravity.
            velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
            PlayJumpSound();
        }
        
        // Gravity is added to the speed and the speed is applied in a second Move, so falls
        // accelerate over time.
        velocity.y += gravity * Time.deltaTime;
        controller.Move(velocity * Time.deltaTime);
    }
    
    void HandleFlyingMovement()
    {
        Vector3 move = transform.right * horizontalInput + transform.forward * verticalInput;
        float currentSpeed = runInput ? runSpeed : walkSpeed;
        controller.Move(move * currentSpeed * Time.deltaTime);
        
        float verticalFly = 0f;
        // Space is read directly rather than through the Jump button; if both keys are held,
        // rising wins.
        if (Input.GetKey(KeyCode.Space))
        {
            verticalFly = 1f;
        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            verticalFly = -1f;
        }
        
        Vector3 flyMove = Vector3.up * verticalFly * flySpeed * Time.deltaTime;
        controller.Move(flyMove);
        
        velocity.y = 0;
    }
    
    void UpdateAnimations()
    {
        bool isWalking = horizontalInput != 0 || verticalInput != 0;
        
        animator.SetBool(isWalkingParamHash, isWalking);
        
        bool isRunning = runInput && isWalking;
        animator.SetBool(isRunningParamHash, isRunning);
        
        if (isRunning)
        {
            // While running, every animator layer plays at double speed.
            animator.speed = 2f;
        }
        else
        {
            animator.speed = 1f;
        }
    }
    
    void UpdateFootsteps()
    {
        // stepTimer keeps its value while airborne or flying and carries on after landing.
        if (isFlying || !isGrounded)
        {
            return;
        }
        
        bool isMoving = horizontalInput != 0 || verticalInput != 0;
        
        if (isMoving)
        {
            float stepInterval = runInput ? runStepInterval : walkStepInterval;
            stepTimer += Time.deltaTime;
            
            // The first step sounds only after a full interval of movement, for example 0.5 s when
            // walking with the defaults.
            if (stepTimer >= stepInterval)
            {
                PlayFootstepSound();
                stepTimer = 0f;
            }
        }
        else
        {
            stepTimer = 0f;
        }
    }
    
    void PlayFootstepSound()
    {
        // Each sound call raycasts the ground again to choose the collection.
        FootstepSoundCollection soundCollection = GetCurrentFootstepSounds();
        if (soundCollection == null) return;
        
        AudioClip[] clips = runInput ? soundCollection.runSounds : soundCollection.walkSounds;
        
        if (clips == null || clips.Length == 0) return;
        
        // Random.Range with int arguments excludes the maximum, so the index always stays inside
        // the array.
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];
        if (randomClip != null)
        {
            audioSource.PlayOneShot(randomClip, runInput ? soundCollection.runVolume : soundCollection.walkVolume);
        }
    }
    
    void PlayJumpSound()
    {
        FootstepSoundCollection soundCollection = GetCurrentFootstepSounds();
        if (soundCollection == null) return;
        
        AudioClip[] clips = soundCollection.jumpSounds;
        
        if (clips == null || clips.Length == 0) return;
        
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];
        if (randomClip != null)
        {
            // The jump uses the controller's jumpSoundVolume, not the collection's jumpVolume.
            audioSource.PlayOneShot(randomClip, jumpSoundVolume);
        }
    }
    
    void PlayLandSound()
    {
        FootstepSoundCollection soundCollection = GetCurrentFootstepSounds();
        if (soundCollection == null) return;
        
        // Landing draws from the same jumpSounds array but plays it at landSoundVolume.
        AudioClip[] clips = soundCollection.jumpSounds;
        
        if (clips == null || clips.Length == 0) return;
        
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];
        if (randomClip != null)
        {
            audioSource.PlayOneShot(randomClip, landSoundVolume);
        }
    }
    
    FootstepSoundCollection GetCurrentFootstepSounds()
    {
        DetectGroundMaterial();
        
        // The first mapping whose tag matches wins, and with no match the default collection is
        // used.
        foreach (MaterialFootstepMapping mapping in materialFootstepMappings)
        {
            if (mapping.groundTag == currentGroundTag)
            {
                return mapping.footstepSounds;
            }
        }
        
        return defaultFootstepSounds;
    }
    
    void DetectGroundMaterial()
    {
        RaycastHit hit;
        // The ray reaches 0.1 past the grounding sphere's radius and tests only groundMask layers.
        if (Physics.Raycast(groundCheck.position, Vector3.down, out hit, groundDistance + 0.1f, groundMask))
        {
            currentGroundTag = hit.collider.tag;
        }
        else
        {
            currentGroundTag = "Untagged";
        }
    }
    
    void LateUpdate()
    {
        if (!enabled)
        {
            return;
        }
        
        // Escape frees or relocks the cursor; mouse look keeps reading input either way.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleCursorLock();
        }
    }
    
    void ToggleCursorLock()
    {
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
    
    void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(groundCheck.position, groundDistance);
        }
        
        // This is drawn only in play mode, because the height and distance are set in Start.
        if (cameraHolder != null && Application.isPlaying)
        {
            Gizmos.color = Color.blue;
            Vector3 cameraRearPos = cameraHolder.TransformPoint(new Vector3(0, currentCameraHeight, -currentCameraDistance));
            Gizmos.DrawWireSphere(cameraRearPos, 0.3f);
            Gizmos.DrawLine(cameraHolder.position, cameraRearPos);
            
            Gizmos.color = Color.green;
            Vector3 cameraFrontPos = cameraHolder.TransformPoint(new Vector3(0, currentCameraHeight, currentCameraDistance));
            Gizmos.DrawWireSphere(cameraFrontPos, 0.3f);
            Gizmos.DrawLine(cameraHolder.position, cameraFrontPos);
        }
    }

    public PlayerData GetPlayerData()
    {
        // Rotations are stored as raw quaternion components rather than Euler angles;
        // LoadPlayerData rebuilds them in the same x, y, z, w order.
        return new PlayerData
        {
            positionX = transform.position.x,
            positionY = transform.position.y,
            positionZ = transform.position.z,
            rotationX = transform.rotation.x,
            rotationY = transform.rotation.y,
            rotationZ = transform.rotation.z,
            rotationW = transform.rotation.w,
            cameraRotationX = playerCamera.localRotation.x,
            cameraRotationY = playerCamera.localRotation.y,
            cameraRotationZ = playerCamera.localRotation.z,
            cameraRotationW = playerCamera.localRotation.w,
        };
    }
    
    public void LoadPlayerData(PlayerData data)
    {
        if (data != null)
        {
            // An enabled CharacterController can overwrite a directly set position, so it is
            // switched off for the teleport and back on afterwards.
            controller.enabled = false;
            
            transform.position = new Vector3(data.positionX, data.positionY, data.positionZ);
            transform.rotation = new Quaternion(data.rotationX, data.rotationY, data.rotationZ, data.rotationW);
            playerCamera.localRotation = new Quaternion(data.cameraRotationX, data.cameraRotationY, data.cameraRotationZ, data.cameraRotationW);
            // Mouse look sets the pitch from xRotation every frame, so it takes the loaded pitch.
            xRotation = playerCamera.localEulerAngles.x;
            // localEulerAngles reports 0 to 360, so for example 350 becomes -10, which lands
            // inside the ±maxLookAngle clamp.
            if (xRotation > 180f) xRotation -= 360f;

            controller.enabled = true;
            
            Debug.Log($"Player data loaded: Position=({data.positionX}, {data.positionY}, {data.positionZ})");
        }
    }
    
    void OnApplicationQuit()
    {
        if (saveLoadManager != null)
        {
            // A save happens on quit only if a manager was found at start.
            saveLoadManager.SaveGame();
        }
    }
}

/// <summary>
/// This is an asset holding random-pick clip arrays for walking, running and jumping, with
/// per-action volumes limited to 0 to 1.
/// </summary>
[CreateAssetMenu(fileName = "New Footstep Sound Collection", menuName = "Audio/Footstep Sound Collection")]
public class FootstepSoundCollection : ScriptableObject
{
    public AudioClip[] walkSounds;
    public AudioClip[] runSounds;
    public AudioClip[] jumpSounds;
    
    [Range(0f, 1f)]
    public float walkVolume = 1f;
    [Range(0f, 1f)]
    public float runVolume = 1f;
    [Range(0f, 1f)]
    public float jumpVolume = 1f;
}

/// <summary>
/// Pairs a collider tag with a footstep collection so the list can be edited in the inspector.
/// </summary>
[System.Serializable]
public class MaterialFootstepMapping
{
    public string groundTag;
    public FootstepSoundCollection footstepSounds;
}
