/*
 * Drives a physics-based wandering NPC. WanderRoutine switches at random between idling and
 * walking on a new heading. While walking and not jumping, FixedUpdate turns the body toward that
 * heading, probes ahead with raycasts for obstacles and ledges, and sets the horizontal velocity
 * along the body's facing. A short enough obstacle starts JumpOverObstacle, which applies impulses
 * and sets isJumping so movement pauses. Attempts are counted per obstacle, and a too-tall
 * obstacle, used-up attempts or a ledge make the NPC turn back. Update feeds the animator, adds
 * idle glances and draws the probe rays.
 */
using UnityEngine;

public class NPCAI : MonoBehaviour
{
    [Header("Movement Settings")]
    public float wanderSpeed = 2f;
    public float idleTime = 2f;
    public float turnSpeed = 120f;
    
    [Header("Raycast Settings")]
    public float obstacleRayLength = 2f;
    public float obstacleRayYOffset = 0.5f;
    
    public float highObstacleRayLength = 3f;
    public float highObstacleRayYOffset = 2f;
    
    public float ledgeRayLength = 3f;
    public float ledgeDetectionForward = 1.5f;
    public int ledgeRaysCount = 4;
    /// <summary>
    /// With the defaults the probes sit 1.5, 1.8, 2.1 and 2.4 m ahead of the NPC.
    /// </summary>
    public float ledgeRaySpacing = 0.3f;
    
    [Header("Layer Settings")]
    public LayerMask obstacleLayer = 1;
    public LayerMask groundLayer = 1;
    
    [Header("Jump Settings")]
    public float jumpForce = 5f;
    public float forwardJumpForce = 3f;
    public float jumpCooldown = 2f;
    public float maxJumpableHeight = 1.5f;
    public int maxJumpAttempts = 3;
    
    [Header("Debug Visualization")]
    public bool showDebugRays = true;
    public Color obstacleRayColor = Color.red;
    public Color highObstacleRayColor = Color.yellow;
    public Color ledgeRayColor = Color.blue;
    public Color safeLedgeRayColor = Color.green;
    
    private Animator animator;
    private Rigidbody rb;
    private Vector3 movementDirection;
    private bool isJumping = false;
    private float lastJumpTime = 0f;
    private float idleTimer = 0f;
    /// <summary>
    /// Hit point of the obstacle being attempted. A reset sets it to Vector3.zero, so the next hit
    /// counts as new unless it lies within 1 m of the world origin.
    /// </summary>
    private Vector3 lastObstaclePosition;
    private int currentJumpAttempts = 0;
    /// <summary>
    /// Time of the latest hit by the low ray, used to treat an obstacle that has gone unseen for
    /// over 3 s as new.
    /// </summary>
    private float lastObstacleCheckTime = 0f;
    
    private enum NPCState
    {
        Idle,
        Walking,
        Jumping
    }
    
    private NPCState currentState = NPCState.Walking;

    void Start()
    {
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        
        if (animator == null)
        {
            Debug.LogError("Animator component not found!");
        }
        
        if (rb == null)
        {
            Debug.LogError("Rigidbody component not found!");
        }
        
        StartCoroutine(WanderRoutine());
    }

    void Update()
    {
        UpdateAnimator();
        HandleIdleState();
        DrawDebugRays();
    }

    void FixedUpdate()
    {
        // JumpOverObstacle runs synchronously up to its first yield, so a jump started here has
        // already set isJumping and the Jumping state before the next check, and no velocity is
        // written on that step.
        if (currentState == NPCState.Walking && !isJumping)
        {
            MoveNPC();
            CheckForObstacles();
            CheckForLedges();
        }
        
        if (currentState == NPCState.Walking && !isJumping && movementDirection != Vector3.zero)
        {
            ApplyMovement();
        }
    }
    
    System.Collections.IEnumerator WanderRoutine()
    {
        while (true)
        {
            // Integer Random.Range excludes its upper bound, so this is an even choice between
            // idling and walking.
            if (Random.Range(0, 2) == 0)
            {
                currentState = NPCState.Idle;
                idleTimer = 0f;
                // Only horizontal velocity is cleared, so gravity keeps acting.
                rb.linearVelocity = new Vector3(0, rb.linearVelocity.y, 0);
                // With idleTime 2 the pause lasts between 2 and 4 s.
                yield return new WaitForSeconds(Random.Range(idleTime, idleTime * 2));
            }
            else
            {
                currentState = NPCState.Walking;
                movementDirection = GetRandomDirection();
                ResetJumpAttempts();
                yield return new WaitForSeconds(Random.Range(3f, 8f));
            }
        }
    }

    Vector3 GetRandomDirection()
    {
        // Sine on x and cosine on z give a unit vector in the ground plane: 0 degrees is +z and 90
        // degrees is +x.
        float randomAngle = Random.Range(0f, 360f);
        return new Vector3(
            Mathf.Sin(randomAngle * Mathf.Deg2Rad),
            0f,
            Mathf.Cos(randomAngle * Mathf.Deg2Rad)
        );
    }

    void MoveNPC()
    {
        if (movementDirection != Vector3.zero && !isJumping)
        {
            Quaternion targetRotation = Quaternion.LookRotation(movementDirection);
            // Turns by at most turnSpeed times the step length; at 120 degrees per second a full
            // reversal takes 1.5 s.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, turnSpeed * Time.fixedDeltaTime);
        }
    }

    void ApplyMovement()
    {
        // Motion follows the body's facing, not movementDirection, so the NPC walks along the arc
        // of its turn; the Rigidbody keeps its own y velocity.
        Vector3 moveForce = transform.forward * wanderSpeed;
        rb.linearVelocity = new Vector3(moveForce.x, rb.linearVelocity.y, moveForce.z);
    }

    void CheckForObstacles()
    {
        RaycastHit hit;
        Vector3 rayStart = transform.position + Vector3.up * obstacleRayYOffset;
        
        if (Physics.Raycast(rayStart, transform.forward, out hit, obstacleRayLength, obstacleLayer))
        {
            // Check if this is a new obstacle or we're stuck on the same one
            if (Vector3.Distance(hit.point, lastObstaclePosition) > 1f || (Time.time - lastObstacleCheckTime) > 3f)
            {
                // Reset jump attempts for new obstacle or after some time
                ResetJumpAttempts();
                // Recorded after the reset, because the reset clears this position; the other
                // order would lose the point.
                lastObstaclePosition = hit.point;
            }
            
            // Refreshed on every hit, so the 3 s window only runs out once the ray has seen
            // nothing for that long.
            lastObstacleCheckTime = Time.time;
            
            if (IsObstacleJumpable())
            {
                // When attempts remain but the cooldown has not passed, nothing happens and the
                // NPC keeps pushing against the obstacle.
                if (currentJumpAttempts < maxJumpAttempts && Time.time - lastJumpTime > jumpCooldown)
                {
                    StartCoroutine(JumpOverObstacle());
                    // Counted after StartCoroutine returns, so the jump's own log shows the
                    // earlier count, for example attempt 0/3 on the first jump.
                    currentJumpAttempts++;
                }
                else if (currentJumpAttempts >= maxJumpAttempts)
                {
                    // Give up and change direction after max attempts
                    Debug.Log("Giving up on this obstacle after " + maxJumpAttempts + " attempts");
                    ChangeDirection();
                    ResetJumpAttempts();
                }
            }
            else
            {
                // Obstacle is too high, change direction
                Debug.Log("Obstacle too high, finding another route");
                ChangeDirection();
                ResetJumpAttempts();
            }
        }
    }

    bool IsObstacleJumpable()
    {
        // Check if there's clearance above the obstacle
        RaycastHit highHit;
        // First test: any hit within highObstacleRayLength at highObstacleRayYOffset above the
        // feet (2 m by default) marks the obstacle too tall, whatever its measured height.
        Vector3 highRayStart = transform.position + Vector3.up * highObstacleRayYOffset;
        
        if (Physics.Raycast(highRayStart, transform.forward, out highHit, highObstacleRayLength, obstacleLayer))
        {
            Debug.Log("Obstacle too tall - high ray blocked at height: " + highObstacleRayYOffset);
            return false; // Obstacle is too tall to jump over
        }
        
        // Also check the height of the obstacle itself
        RaycastHit obstacleHit;
        // Second test, with a ray just above the feet. If this ray hits nothing, the obstacle
        // counts as jumpable.
        Vector3 rayStart = transform.position + Vector3.up * 0.1f;
        
        if (Physics.Raycast(rayStart, transform.forward, out obstacleHit, obstacleRayLength, obstacleLayer))
        {
            // Height is the top of the collider that the ray 0.1 m up hits.
            float obstacleHeight = obstacleHit.collider.bounds.max.y - transform.position.y;
            // Example: an NPC at y 0 facing a box whose bounds top is at 1.2 passes with the
            // default 1.5, while a top at 1.8 fails. The bounds are world-axis-aligned, so a
            // rotated collider can read taller than its faces.
            if (obstacleHeight > maxJumpableHeight)
            {
                Debug.Log($"Obstacle too high: {obstacleHeight} > {maxJumpableHeight}");
                return false;
            }
        }
        
        return true; // Can jump over
    }

    void CheckForLedges()
    {
        // Starts as a ledge and is cleared by the first probe that finds ground within
        // ledgeRayLength below, so the NPC turns only when every probe misses. With ledgeRaysCount
        // of zero or less, no probe runs and a ledge is reported on every step.
        bool ledgeDetected = true;
        
        for (int i = 0; i < ledgeRaysCount; i++)
        {
            float forwardDistance = ledgeDetectionForward + (i * ledgeRaySpacing);
            // Probes start at the NPC's own pivot height, not raised.
            Vector3 ledgeRayStart = transform.position + transform.forward * forwardDistance;
            
            RaycastHit ledgeHit;
            if (Physics.Raycast(ledgeRayStart, Vector3.down, out ledgeHit, ledgeRayLength, groundLayer))
            {
                ledgeDetected = false;
                break;
            }
        }
        
        if (ledgeDetected)
        {
            ChangeDirection();
            ResetJumpAttempts();
        }
    }

    System.Collections.IEnumerator JumpOverObstacle()
    {
        isJumping = true;
        currentState = NPCState.Jumping;
        // The cooldown is measured from take-off, so with jumpCooldown 2 the next jump can begin
        // no sooner than 2 s after this one started.
        lastJumpTime = Time.time;
        
        Debug.Log($"Attempting jump over obstacle (attempt {currentJumpAttempts}/{maxJumpAttempts})");
        
        // Apply upward force
        rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
        
        // Apply additional forward force
        rb.AddForce(transform.forward * forwardJumpForce, ForceMode.Impulse);
        
        // Wait for jump to complete
        yield return new WaitForSeconds(0.8f);
        
        // After 0.8 s control returns to FixedUpdate whether or not the NPC has landed.
        isJumping = false;
        // The wander routine may have turned the NPC idle during the jump; that state stays.
        if (currentState == NPCState.Jumping)
            currentState = NPCState.Walking;
        
        // Check if jump was successful by looking ahead again
        yield return new WaitForSeconds(0.5f);
        // Runs 1.3 s after take-off, by which time FixedUpdate may already have started another
        // attempt.
        CheckForJumpSuccess();
    }
    
    void CheckForJumpSuccess()
    {
        RaycastHit hit;
        Vector3 rayStart = transform.position + Vector3.up * obstacleRayYOffset;
        
        if (Physics.Raycast(rayStart, transform.forward, out hit, obstacleRayLength, obstacleLayer))
        {
            // Still see an obstacle - jump might have failed
            if (Vector3.Distance(hit.point, lastObstaclePosition) < 2f)
            {
                Debug.Log("Jump may have failed - still detecting obstacle");
                // Don't change direction immediately, let the next jump attempt handle it
            }
        }
        else
        {
            // No obstacle ahead - jump was successful!
            Debug.Log("Jump successful!");
            // Clearing the count gives the next obstacle a full set of attempts.
            ResetJumpAttempts();
        }
    }

    void ChangeDirection()
    {
        // A heading that still points behind the NPC is kept while it turns, so the checks on the
        // next steps do not pick another one and flip the turn side.
        if (Vector3.Dot(movementDirection, transform.forward) < 0f) return;
        // Turns the current facing by 120 to 240 degrees about y, so the new heading points into
        // the rear third; 180 is straight back.
        float randomAngle = Random.Range(120f, 240f);
        movementDirection = Quaternion.Euler(0, randomAngle, 0) * transform.forward;
        ResetJumpAttempts();
    }
    
    void ResetJumpAttempts()
    {
        currentJumpAttempts = 0;
        lastObstaclePosition = Vector3.zero;
    }

    void HandleIdleState()
    {
        if (currentState == NPCState.Idle)
        {
            idleTimer += Time.deltaTime;
            
            // The chance is rolled on each rendered frame, so glances come more often at higher
            // frame rates; the integer Range gives -45 to 44 degrees.
            if (idleTimer > 1f && Random.Range(0, 100) < 10) // 10% chance to look around each frame
            {
                transform.Rotate(0, Random.Range(-45, 45), 0);
            }
        }
    }

    void UpdateAnimator()
    {
        if (animator == null) return;
        
        // During a jump both flags are false.
        animator.SetBool("IsWalking", currentState == NPCState.Walking);
        animator.SetBool("IsIdle", currentState == NPCState.Idle);
    }

    void DrawDebugRays()
    {
        if (!showDebugRays) return;
        
        // Draw obstacle detection ray (low)
        Vector3 rayStart = transform.position + Vector3.up * obstacleRayYOffset;
        Debug.DrawRay(rayStart, transform.forward * obstacleRayLength, obstacleRayColor);
        
        // Draw high obstacle detection ray
        Vector3 highRayStart = transform.position + Vector3.up * highObstacleRayYOffset;
        Debug.DrawRay(highRayStart, transform.forward * highObstacleRayLength, highObstacleRayColor);
        
        // Draw ledge detection ray
        for (int i = 0; i < ledgeRaysCount; i++)
        {
            float forwardDistance = ledgeDetectionForward + (i * ledgeRaySpacing);
            Vector3 ledgeRayStart = transform.position + transform.forward * forwardDistance;
            
            RaycastHit ledgeHit;
            // These raycasts only pick the ray colour: safeLedgeRayColor where ground is found,
            // ledgeRayColor otherwise.
            bool groundDetected = Physics.Raycast(ledgeRayStart, Vector3.down, out ledgeHit, ledgeRayLength, groundLayer);
            
            Color rayColor = groundDetected ? safeLedgeRayColor : ledgeRayColor;
            Debug.DrawRay(ledgeRayStart, Vector3.down * ledgeRayLength, rayColor);
        }
    }
    
    void OnDrawGizmosSelected()
    {
        if (!showDebugRays) return;
        
        // Visualize rays in scene view
        Vector3 rayStart = transform.position + Vector3.up * obstacleRayYOffset;
        Gizmos.color = obstacleRayColor;
        Gizmos.DrawLine(rayStart, rayStart + transform.forward * obstacleRayLength);
        
        Vector3 highRayStart = transform.position + Vector3.up * highObstacleRayYOffset;
        Gizmos.color = highObstacleRayColor;
        Gizmos.DrawLine(highRayStart, highRayStart + transform.forward * highObstacleRayLength);
        
        Gizmos.color = ledgeRayColor;
        for (int i = 0; i < ledgeRaysCount; i++)
        {
            float forwardDistance = ledgeDetectionForward + (i * ledgeRaySpacing);
            Vector3 ledgeRayStart = transform.position + transform.forward * forwardDistance;
            Gizmos.DrawSphere(ledgeRayStart, 0.05f);
            Gizmos.DrawLine(ledgeRayStart, ledgeRayStart + Vector3.down * ledgeRayLength);
        }
        
        // Visualize jumpable height
        Gizmos.color = Color.cyan;
        // The cube is centred at half of maxJumpableHeight, so it spans from the pivot up to that
        // height.
        Gizmos.DrawWireCube(transform.position + Vector3.up * maxJumpableHeight * 0.5f, new Vector3(0.5f, maxJumpableHeight, 0.5f));
    }
}
