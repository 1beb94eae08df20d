/*
 * Ferries a rider horizontally across the camera view, turning back at either edge. Start replaces
 * an entity rider's own colliders and effectors with the children of an instantiated prefab, then
 * aims the cloud toward the camera's centre. It moves only while `loaded` is set by an
 * "EntityLoader" trigger and `GameManager.allowEntityMovement` is true. A player that lands on it
 * from above becomes the rider, and Update keeps the rider 0.5 units above the cloud. With no
 * rider, or a rider without `EntityController`, `despawnCheck` counts down, blinks, then destroys
 * the cloud.
 */
using System;
using UnityEngine;

public class Cloud : MonoBehaviour
{
	private void Start()
	{
		this.sprite = base.GetComponent<SpriteRenderer>();
		if (this.rider != null)
		{
			EntityController entity = this.rider.GetComponent<EntityController>();
			if (entity != null)
			{
				foreach (Collider2D collider in entity.GetComponentsInChildren<Collider2D>())
				{
					Destroy(collider);
				}
				foreach (PlatformEffector2D effector in entity.GetComponentsInChildren<PlatformEffector2D>())
				{
					Destroy(effector);
				}
				// The prefab's children become the rider's collision shapes; the emptied instance
				// itself remains a child of the rider.
				GameObject collision = Instantiate(this.overrideEntityCollision, this.rider.transform.position, this.rider.transform.rotation);
				collision.transform.SetParent(this.rider.transform);
				// The first child is moved each time, as moving one shifts the rest down.
				while (collision.transform.childCount > 0)
				{
					collision.transform.GetChild(0).SetParent(this.rider.transform);
				}
			}
		}
		this.cam = GameObject.FindGameObjectWithTag("MainCamera");
		if (this.cam == null)
		{
			Debug.LogWarning("There's no tagged camera! Oh no!");
		}
		this.travelRange = this.cam.GetComponent<Camera>().orthographicSize;
		// Facing the camera: a cloud left of the camera's x gets dir 1 and moves right.
		this.dir = -1;
		if (base.transform.position.x < this.cam.transform.position.x)
		{
			this.dir = 1;
		}
		this.vel = 8f;
	}

	private void Update()
	{
		if (this.rider != null)
		{
			this.rider.transform.position = base.transform.position + Vector3.up * 0.5f;
		}
	}

	private void FixedUpdate()
	{
		if (this.rider != null)
		{
			// A rider without `EntityController` keeps order 1001; an entity rider is reset to 2
			// below.
			base.GetComponent<SpriteRenderer>().sortingOrder = 1001;
			this.playerBasedObjs.SetActive(this.rider.GetComponent<PlayerBehavior>() != null);
			EntityController entity = this.rider.GetComponent<EntityController>();
			if (entity == null)
			{
				this.despawnCheck();
				return;
			}
			if (this.loaded)
			{
				entity.loaded = true;
			}
			base.GetComponent<SpriteRenderer>().sortingOrder = 2;
			if (!entity.alive)
			{
				// Only a rider parented directly to the cloud is detached.
				if (entity.transform.parent == base.transform)
				{
					this.rider.transform.SetParent(null);
				}
				this.rider = null;
				return;
			}
			if (this.rider.GetComponent<ThemeApplier>() != null && base.GetComponent<ThemeApplier>().thisZone != null)
			{
				this.rider.GetComponent<ThemeApplier>().ApplyTheme(base.GetComponent<ThemeApplier>().thisZone);
			}
			if (this.loaded && GameManager.allowEntityMovement)
			{
				bool braking = false;
				// Measured before this frame's move, so the edge checks below use the previous
				// position.
				float offset = base.transform.position.x - this.cam.transform.position.x;
				// Within 2 units of the edge it is heading to, brake at 15 per second; braking stops
				// the cruise step below from undoing the braking this frame.
				if (this.dir == -1 && offset < -this.travelRange + 2f)
				{
					this.vel -= 15f * Time.deltaTime;
					braking = true;
				}
				else if (this.dir == 1 && offset > this.travelRange - 2f)
				{
					this.vel -= 15f * Time.deltaTime;
					braking = true;
				}
				// Braking from 8 at 15 per second reaches this floor of 1 after about 0.47
				// seconds, so the cloud still creeps to the edge.
				this.vel = Mathf.Max(1f, this.vel);
				base.transform.position += this.vel * Time.deltaTime * this.dir * Vector3.right;
				float cruiseSpeed = 8f;
				// Past an edge, the direction flips and speed grows 10 per second; returning skips
				// the cruise adjustment.
				if (offset > this.travelRange)
				{
					this.dir = -1;
					this.vel += 10f * Time.deltaTime;
					return;
				}
				if (offset < -this.travelRange)
				{
					this.dir = 1;
					this.vel += 10f * Time.deltaTime;
					return;
				}
				if (this.vel > cruiseSpeed)
				{
					this.vel -= 10f * Time.deltaTime;
					if (this.vel < cruiseSpeed)
					{
						this.vel = cruiseSpeed;
						return;
					}
				}
				else if (this.vel < cruiseSpeed && !braking)
				{
					// Not clamped, so speed may pass 8 slightly and then decays back next step.
					this.vel += 15f * Time.deltaTime;
				}
			}
			return;
		}
		base.GetComponent<SpriteRenderer>().sortingOrder = -1;
		this.playerBasedObjs.SetActive(false);
		this.despawnCheck();
	}

	private void despawnCheck()
	{
		if (this.loaded && GameManager.allowEntityMovement)
		{
			this.despawnTimer -= Time.deltaTime;
			if (this.despawnTimer < 0f)
			{
				if (this.rider != null)
				{
					PlayerBehavior player = this.rider.GetComponent<PlayerBehavior>();
					if (player != null)
					{
						player.vehicle = null;
					}
				}
				Destroy(base.gameObject);
				return;
			}
			// Only a cloud without an entity rider reaches this countdown.
			if (this.despawnTimer < 2f)
			{
				// Visible when the tenths count is odd: 1.35 gives 13 and shows, 1.25 gives 12 and
				// hides, a blink every 0.1 seconds.
				this.sprite.enabled = (Mathf.Floor(this.despawnTimer * 10f) % 2f == 1f);
			}
		}
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		GameObject other = collision.gameObject;
		PlayerBehavior player = other.GetComponent<PlayerBehavior>();
		// Boarding needs a free cloud and a vehicle-less player above its centre that is falling
		// or has no `Rigidbody2D`.
		if (this.rider == null && player != null && player.vehicle == null && other.transform.position.y > base.transform.position.y && (other.GetComponent<Rigidbody2D>() == null || other.GetComponent<Rigidbody2D>().velocity.y < 0f))
		{
			this.rider = other;
			player.vehicle = base.gameObject;
		}
	}

	protected virtual void OnTriggerStay2D(Collider2D collider)
	{
		if (collider.gameObject.tag == "EntityLoader")
		{
			// Direction and speed are reset only on entry, not while staying inside the loader.
			if (!this.loaded)
			{
				this.dir = -1;
				if (base.transform.position.x < this.cam.transform.position.x)
				{
					this.dir = 1;
				}
				this.vel = 8f;
			}
			this.loaded = true;
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D collider)
	{
		if (collider.gameObject.tag == "EntityLoader")
		{
			this.loaded = false;
		}
	}

	public GameObject rider;

	public GameObject overrideEntityCollision;

	public float despawnTimer;

	public GameObject playerBasedObjs;

	protected float vel;

	protected int dir;

	protected float travelRange;

	protected GameObject cam;

	protected bool loaded;

	private SpriteRenderer sprite;
}
