/*
 * Drives a 2D character from the A, D and W keys. Each frame, updateKey advances one counter per
 * key. Update turns those counters into a walk direction and a jump, writes the Rigidbody2D
 * velocity, keeps x inside the ground's width, and picks an animation pose and facing. Collisions
 * with objects tagged "Ground" set the on-ground flag, and falling or jumping clears it. Start
 * must run before Update, because it caches the components and the x limits that Update uses.
 */
using UnityEngine;
using PixelLiner;
using PixelLiner.PixelLinerLib;

public class MyCharacter : MonoBehaviour
{
	public float walkSpeed = 3.43f;
	public float ySpeedMax = -5.0f;
	public float ySpeedStart = 6.31f;
	public float ySpeedKeyReleased = 3.515f;

    PxlCharaAnimator TargetAnim;
    Rigidbody2D TargetRigidBody;

    float positionx_min;
    float positionx_max;

    /// <summary>
    /// Sign gives the direction (negative is left). 1 means the key is held, 2 means the key was
    /// pressed more recently than the other one, and 0 means no walking.
    /// </summary>
    int move_aim = 0;
    bool is_on_ground = false;
    /// <summary>
    /// Counts the frames of jump boost still left. It is set to -1 when W is released during the
    /// boost.
    /// </summary>
    int jump_pushing = 0;

    void Start()
    {
        this.TargetAnim = this.GetComponent<PxlCharaAnimator>();
        this.TargetRigidBody = this.GetComponent<Rigidbody2D>();

		GameObject Ground = GameObject.Find("Ground");
		// The limits are half of the Ground object's x scale less 0.2, centred on zero. For
		// example, a scale of 10 gives limits of -4.9 and 4.9. This assumes an object named Ground
		// exists.
		this.positionx_max = (Ground.transform.localScale.x - 0.2f) / 2;
		this.positionx_min = -this.positionx_max;
	}

    void Update()
    {
        this.updateKey();

		Vector2 velo = this.TargetRigidBody.velocity;
		if (this.isRightOn() || this.isLeftOn())
        {
            // While both keys are held, a fresh press (±2) wins over the older key and stays until
            // its key is released, so the newest direction is kept.
            if (this.isRightOn() && this.move_aim != -2 && this.move_aim != 2) this.move_aim = 1;
            if (this.isLeftOn() && this.move_aim != 2 && this.move_aim != -2) this.move_aim = -1;
        } else this.move_aim = 0;
        if (this.isRightPushDown()) this.move_aim = 2;
        if (this.isLeftPushDown()) this.move_aim = -2;
        if (this.isLeftUp() && this.move_aim == -2) this.move_aim = -1;
        if (this.isRightUp() && this.move_aim == 2) this.move_aim = 1;

        if (this.is_on_ground && this.isTopPushDown())
        {
            // A jump gives up to 7 frames of ySpeedStart while W stays held. Releasing W earlier
            // sets the counter to -1, which ends the boost.
            this.jump_pushing = 7;
        }
        float nwalk = velo.x;
        if (this.jump_pushing > 0)
        {
            this.is_on_ground = false;
            if (!this.isTopOn()) this.jump_pushing = -1;
            else this.jump_pushing--;
        }
        if (velo.y < -0.06f)
        {
            this.is_on_ground = false;
        }
        if (this.move_aim == 0)
        {
            nwalk = 0;
        } else
        {
            nwalk = (this.move_aim <= 0 ? -1 : 1) * this.walkSpeed;
        }

        velo.x = nwalk;
        if (this.jump_pushing > 0)
        {
            velo.y = this.ySpeedStart;
        } else
        {
            // Releasing W while rising faster than ySpeedKeyReleased cuts the upward speed to that
            // value, so a short tap gives a short jump.
            if (this.isTopUp() && velo.y > this.ySpeedKeyReleased)
            {
                velo.y = this.ySpeedKeyReleased;
            }
        }

        // ySpeedMax is negative, so this caps falling speed; for example, -8 becomes -5.
        velo.y = Mathf.Max(velo.y, this.ySpeedMax);

		this.TargetRigidBody.velocity = velo;

		// The position is clamped only on frames where the character moves sideways.
		if (velo.x != 0)
		{
			Vector3 p = this.transform.position;
			p.x = Mathf.Clamp(p.x, this.positionx_min, this.positionx_max);
			this.transform.position = p;
        }


		string apos = "walk";
        if (!is_on_ground)
        {
            // In the air, the pose is chosen by vertical direction; on the ground, it is chosen by
            // whether horizontal speed is under 0.1.
            apos = velo.y > 0 ? "jump" : "fall";
        } else
        {
            apos = Mathf.Abs(nwalk) < 0.1f ? "stand" : "walk";
        }
        this.TargetAnim.setPose(apos);

        // Facing is left untouched while idle, so the character keeps the last direction it faced.
        if (this.move_aim != 0) this.TargetAnim.setAim(this.move_aim <= 0 ? AIM.L : AIM.R);
    }
    private void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag == "Ground")
        {
            if (!this.is_on_ground) this.is_on_ground = true;
        }
    }
    private void OnCollisionStay2D(Collision2D col)
    {
        if (col.gameObject.tag == "Ground")
        {
            if (!this.is_on_ground) this.is_on_ground = true;
        }
    }

    /// <summary>
    /// Each key's counter is 1 on the frame it is pressed and rises while it is held. It is -1 on
    /// the frame it is released and 0 otherwise.
    /// </summary>
    int mvL = 0, mvR = 0, mvT = 0;
    public void updateKey()
    {
        // This must run once per frame before the is* queries. The increment ages last frame's
        // state, turning -1 into 0 and 1 into 2, so PushDown and Up each hold for exactly one
        // frame.
        if (this.mvL != 0) this.mvL++;
        if (this.mvR != 0) this.mvR++;
        if (this.mvT != 0) this.mvT++;

        // キー入力を適用
        if (Input.GetKeyDown(KeyCode.A)) this.mvL = 1; else if (Input.GetKeyUp(KeyCode.A)) this.mvL = -1;
        if (Input.GetKeyDown(KeyCode.D)) this.mvR = 1; else if (Input.GetKeyUp(KeyCode.D)) this.mvR = -1;
        if (Input.GetKeyDown(KeyCode.W)) this.mvT = 1; else if (Input.GetKeyUp(KeyCode.W)) this.mvT = -1;
    }

    public bool isRightOn()
    {
        return this.mvR > 0;
    }
    public bool isLeftOn()
    {
        return this.mvL > 0;
    }

    public bool isRightPushDown()
    {
        return this.mvR == 1;
    }
    public bool isLeftPushDown()
    {
        return this.mvL == 1;
    }
    public bool isTopPushDown()
    {
        return this.mvT == 1;
    }
    public bool isTopOn()
    {
        return this.mvT > 0;
    }
    public bool isRightUp()
    {
        return this.mvR == -1;
    }
    public bool isLeftUp()
    {
        return this.mvL == -1;
    }
    public bool isTopUp()
    {
        return this.mvT == -1;
    }

}
