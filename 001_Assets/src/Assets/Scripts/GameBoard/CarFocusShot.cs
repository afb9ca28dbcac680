/*
 * Places a focus rig on one car and fills its driver name, rank and icon. FocusOn stores the car
 * and applies the one-time rotation, icon, animator flag and palette tint. Update then keeps the
 * rig's position and the name and rank text tracking that car every frame.
 */
using Cinemachine;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class CarFocusShot : MonoBehaviour
{
    public CinemachineVirtualCamera m_camera;

    [SerializeField]
    private Text m_driverName = null;

    [SerializeField]
    private Text m_driverRank = null;

    [SerializeField]
    private ZalnoviaImage m_driverIcon = null;

    [SerializeField]
    private Animator m_animator = null;

    private ClientCar car;

    public void FocusOn(ClientCar car)
    {
        // The car must be non-null, since it is read before it is stored.
        bool isOwnPlayer = car.IsLocalPlayer;

        this.car = car;
        UpdateCar();
        // Rotation is set once to 90 degrees yaw. UpdateCar only moves the position, so the rig
        // does not turn with the car.
        this.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        this.m_driverIcon.sprite = Resources.Load<Sprite>(car.DriverIcon);
        this.m_animator.SetBool("IsOwnPlayer", isOwnPlayer);

        // Includes inactive children, so tinters on hidden parts also get the player or rival
        // palette.
        PaletteTinter[] tinters = this.GetComponentsInChildren<PaletteTinter>(true);
        Palette.EItemType itemType = (isOwnPlayer ? Palette.EItemType.PlayerTeam : Palette.EItemType.RivalTeam);
        foreach (PaletteTinter tinter in tinters)
        {
            tinter.ItemType = itemType;
        }
    }

    private void Update()
    {
        if (this.car != null)
        {
            UpdateCar();
        }
    }

    private void UpdateCar()
    {
        this.transform.position = car.transform.position;
        this.m_driverName.text = car.DriverTagName;
        this.m_driverRank.text = car.RaceRank.ToOrdinal();
    }
}
