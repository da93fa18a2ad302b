using UnityEngine;

/// <summary>
/// Represents an item dropped on the ground when a block is broken.
/// Automatically attracts to player and can be picked up.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class ItemDrop : MonoBehaviour
{
    [Header("Item Data")]
    public GameObject blockPrefab;
    public int quantity = 1;
    
    [Header("Visual Settings")]
    [SerializeField] private float bobSpeed = 2f;
    [SerializeField] private float bobHeight = 0.3f;
    [SerializeField] private float rotationSpeed = 50f;
    
    [Header("Pickup Settings")]
    [SerializeField] private float attractionRadius = 5f;
    [SerializeField] private float attractionSpeed = 8f;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private float pickupRadius = 1.5f;
    
    private Rigidbody rb;
    private Vector3 startPosition;
    private float bobOffset;
    private Transform playerTransform;
    private bool isBeingAttracted = false;
    private SurvivalInventory playerInventory;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
        // Damping slows the launch and attraction drift so the drop settles rather than sliding.
        rb.linearDamping = 2f;
        
        // Make collider a trigger for pickup
        Collider col = GetComponent<Collider>();
        // Only where the prefab has another collider to rest on: as its only collider, a trigger
        // would let the drop fall through the ground. Pickup also works by distance.
        if (col != null && GetComponentsInChildren<Collider>().Length > 1)
        {
            col.isTrigger = true;
        }

        // Randomize bob offset so all drops don't bob in sync
        bobOffset = Random.Range(0f, Mathf.PI * 2f);
    }

    private void Start()
    {
        // Bobbing is centred on the spawn height captured here, not where the drop later settles.
        startPosition = transform.position;
        
        // Find player
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerTransform = player.transform;
            playerInventory = player.GetComponent<SurvivalInventory>();
        }

        // Small upward velocity on drop
        rb.AddForce(Vector3.up * 3f, ForceMode.Impulse);
    }

    private void Update()
    {
        HandleBobbing();
        HandleRotation();
        HandleAttraction();
        CheckPickup();
    }

    private void HandleBobbing()
    {
        if (!isBeingAttracted)
        {
            // Only bob if moving slowly or stationary
            if (rb.linearVelocity.magnitude < 0.5f)
            {
                float newY = startPosition.y + Mathf.Sin(Time.time * bobSpeed + bobOffset) * bobHeight;
                Vector3 newPos = new Vector3(transform.position.x, newY, transform.position.z);
                
                // Lerping eases toward the bob height rather than snapping to it.
                transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * 2f);
            }
        }
    }

    private void HandleRotation()
    {
        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime, Space.World);
    }

    private void HandleAttraction()
    {
        if (playerTransform == null)
            return;

        float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);

        // Inside the radius gravity is off and velocity eases toward a fixed-speed pull at the
        // player; leaving the radius restores gravity.
        if (distanceToPlayer <= attractionRadius)
        {
            isBeingAttracted = true;
            rb.useGravity = false;

            Vector3 directionToPlayer = (playerTransform.position - transform.position).normalized;
            Vector3 newVelocity = directionToPlayer * attractionSpeed;
            
            rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, newVelocity, Time.deltaTime * 5f);
        }
        else
        {
            isBeingAttracted = false;
            rb.useGravity = true;
        }
    }

    private void CheckPickup()
    {
        if (playerTransform == null || playerInventory == null)
            return;

        float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);

        // The distance check picks up items even if the trigger enter event was missed.
        if (distanceToPlayer <= pickupRadius)
        {
            TryPickup();
        }
    }

    private void TryPickup()
    {
        if (playerInventory == null || blockPrefab == null)
            return;

        // AddItem returns what did not fit; the drop keeps only that remainder and stays in the
        // world until it reaches zero.
        int leftover = playerInventory.AddItem(blockPrefab, quantity);
        
        if (leftover < quantity)
        {
            // Partially or fully picked up
            quantity = leftover;
            
            if (quantity <= 0)
            {
                Destroy(gameObject);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            TryPickup();
        }
    }

    /// <summary>
    /// Spawns an ItemDrop prefab at the given position.
    /// </summary>
    public static void SpawnDrop(GameObject dropPrefab, GameObject blockPrefab, Vector3 position, int quantity = 1)
    {
        if (dropPrefab == null || blockPrefab == null)
            return;

        // The ItemDrop component is optional on the spawned prefab; without it the block and
        // quantity are not assigned.
        GameObject dropObj = Instantiate(dropPrefab, position, Quaternion.identity);
        ItemDrop itemDrop = dropObj.GetComponent<ItemDrop>();
        
        if (itemDrop != null)
        {
            itemDrop.blockPrefab = blockPrefab;
            itemDrop.quantity = quantity;
        }
    }
}
