/*
 * Frames the first two local player cars together and shows a driver card for each. FocusOnCars
 * looks up each car's driver card and instantiates the card prefab under that driver's parent, so
 * both cars must exist when it is called. Update then, each frame, moves this rig to the midpoint
 * of the two cars and turns it to their average heading. It also moves each driver canvas onto its
 * car. Update does nothing until a race exists and both cars are found.
 */
using Cinemachine;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class FTUECarFocusShot : MonoBehaviour
{
    public CinemachineVirtualCamera m_camera;

    [SerializeField]
    private UILootCard m_cardPrefab = null;

    [SerializeField]
    private Canvas m_driver1Canvas = null;

    [SerializeField]
    private Transform m_driver1Parent = null;

    [SerializeField]
    private Canvas m_driver2Canvas = null;

    [SerializeField]
    private Transform m_driver2Parent = null;

    public void FocusOnCars()
    {
        ClientCar car1 = Game.Race.Cars.GetLocalPlayerCar(0);
        ClientCar car2 = Game.Race.Cars.GetLocalPlayerCar(1);

        var driver1 = Game.CardManager.GetDriverCard(car1.DriverGUID, 1);
        var driver2 = Game.CardManager.GetDriverCard(car2.DriverGUID, 1);

        // Each call instantiates two new cards; cards from earlier calls stay under the parents.
        UILootCard card1 = Instantiate<UILootCard>(m_cardPrefab, m_driver1Parent);
        UILootCard card2 = Instantiate<UILootCard>(m_cardPrefab, m_driver2Parent);

        RectTransform rectTrans1 = card1.GetComponent<RectTransform>();
        RectTransform rectTrans2 = card2.GetComponent<RectTransform>();

        // Resets local placement, so each card sits at its parent's origin whatever transform the
        // prefab was saved with.
        rectTrans1.localPosition = Vector3.zero;
        rectTrans1.localRotation = Quaternion.identity;
        rectTrans2.localPosition = Vector3.zero;
        rectTrans2.localRotation = Quaternion.identity;

        card1.SetDriver(driver1, 0, 1, false);
        card2.SetDriver(driver2, 0, 1, false);
    }

    private void Update()
    {
        if (Game.Race == null)
        {
            return;
        }

        ClientCar car1 = Game.Race.Cars.GetLocalPlayerCar(0);
        ClientCar car2 = Game.Race.Cars.GetLocalPlayerCar(1);

        if (car1 == null || car2 == null)
        {
            return;
        }

        Vector3 medianPosition = Vector3.Lerp(car1.transform.position, car2.transform.position, 0.5f);
        // LerpAngle takes the shorter way round, so headings of 350 and 10 degrees average to 0,
        // not 180.
        float medianYAngle = Mathf.LerpAngle(car1.transform.eulerAngles.y, car2.transform.eulerAngles.y, 0.5f);
        this.transform.position = medianPosition;
        this.transform.eulerAngles = new Vector3(0f, medianYAngle, 0f);

        m_driver1Canvas.transform.position = car1.transform.position;
        m_driver2Canvas.transform.position = car2.transform.position;
    }
}
