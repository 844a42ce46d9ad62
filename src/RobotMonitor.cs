/*
 * Runs the game loop: assemble a randomly built robot, race it, then destroy it and spawn the next
 * one. state moves from Assemble to RaceTime through RaceTime(), to Interim while GenerateNext
 * waits five seconds, and back to Assemble. ActiveSet holds the current body and its loose parts
 * and is null during that wait. Update only handles Assemble and RaceTime, so nothing touches the
 * missing set in Interim. UpdateUI runs on a repeating timer, separate from the per-frame logic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class RobotMonitor: MonoBehaviour {

    public enum GameState
    {
        Assemble,
        RaceTime,
        Interim
    }
    public GameState state;
    public List<RobotRoot> ValidRoots;
    public List<DragAndDropPart> ValidParts;
    public List<DragAndDropPart> ValidHeadParts;
    [System.Serializable]
    public class PartSet
    {
        public List<DragAndDropPart> Parts;
        public RobotRoot Body;
    }
    public PartSet ActiveSet;

    public Button ResetButton;
    public Button RaceButton;
    public Transform PartsBox;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI BestTravelDistanceText;
    public TextMeshProUGUI TravelDistanceText;
    /// <summary>
    /// Count of robots that have been given up on, raised once per GenerateNext.
    /// </summary>
    int FixedRobots;
    public Transform Camera;
    /// <summary>
    /// Level time when the race began; gives the robot an 8 second grace period before it can be
    /// given up automatically.
    /// </summary>
    float TimeRaceStarted;
    public Transform RaceStartPosition;
    public float CurrentDistance;
    public float FurthestDistance;
    public float CameraFollowSpeed = 3;
    /// <summary>
    /// Rolling window of recent body velocities used to detect a stalled robot.
    /// </summary>
    List<Vector2> AverageVelocityCalc;
    // Start is called before the first frame update
    void Start()
    {
        // UI refreshes every 0.1 s starting after 1 s; the first ResetParts runs after a 0.1 s
        // delay.
        InvokeRepeating("UpdateUI", 1, 0.1f);
        Invoke("ResetParts", 0.1f);
        AverageVelocityCalc =  new List<Vector2>();
    }
    void Update()
    {
        switch (state)
        {
            case GameState.Assemble:
                // With every part attached, the body is released to physics while still in
                // Assemble; an empty part list also counts as complete.
                bool canGo = true;
                foreach (DragAndDropPart item in ActiveSet.Parts)
                {
                    if(!item.Attached)
                    {
                        canGo = false;
                        break;
                    }
                }
                if (canGo)
                {
                    ActiveSet.Body.GetComponent<Rigidbody2D>().isKinematic = false;

                }

                // A right click resets the parts; otherwise break leaves the switch.
                if (Input.GetMouseButtonDown(1))
                {
                    ResetParts();
                }
                else
                {
                    break;
                }
                return;
            case GameState.RaceTime:
             // The camera keeps a z offset of -10 from the body and moves at most
             // CameraFollowSpeed units per second.
             Camera.position = Vector3.MoveTowards(Camera.position,ActiveSet.Body.transform.position + Vector3.forward * -10,CameraFollowSpeed * Time.deltaTime);
                // Straight-line distance from the start in any direction, not just forward
                // progress.
                CurrentDistance = (ActiveSet.Body.transform.position - RaceStartPosition.position).magnitude;
                // The count never exceeds 201: at 201 the oldest sample is removed and a new one
                // added, so the average covers about the last 201 frames.
                if(AverageVelocityCalc.Count > 200)
                {
                    AverageVelocityCalc.RemoveAt(0);
                }
                AverageVelocityCalc.Add(ActiveSet.Body.rigidbody2D.velocity);
                Vector2 ave = Vector2.zero;
                foreach (Vector2 item in AverageVelocityCalc)
                {
                    ave += item;
                }
                ave /=  AverageVelocityCalc.Count;
                // For example, samples averaging 0.01 units/s after 9 seconds of racing trigger a
                // give-up; the same average at 5 seconds does not.
                if(ave.magnitude < 0.015f && Time.timeSinceLevelLoad - TimeRaceStarted > 8)
                {
                    GiveUp();
                }
            break;



        }

    }
    public void GiveUp()
    {
        StartCoroutine(GenerateNext());
    }
    void UpdateUI()
    {
        // Best distance is updated only here, so it can lag the live value by up to one 0.1 s
        // tick.
        if (FurthestDistance < CurrentDistance)
        {
            FurthestDistance = CurrentDistance;
        }
        TravelDistanceText.text = "Travel Distance: " + CurrentDistance;
        BestTravelDistanceText.text = "Best Travel Distance: " + FurthestDistance;
    }

    /// <summary>
    /// Also works as the Give Up button while racing, and is ignored during Interim.
    /// </summary>
    public void RaceTime()
    {
        if(state == GameState.RaceTime)
        {
            GiveUp();
            return;
        }
        if(state == GameState.Interim)
        {
            return;
        }
        bool isFinished = true;
        foreach (DragAndDropPart item in ActiveSet.Parts)
        {
            if (!item.Attached)
            {
                isFinished = false;
                break;
            }
        }
        if (isFinished)
        {
            // The body is moved to the start, and if the body is itself a draggable part, its
            // motor starts too.
            ActiveSet.Body.transform.position = RaceStartPosition.position;
            ActiveSet.Body.transform.rotation = RaceStartPosition.rotation;
            if (ActiveSet.Body.GetComponent<DragAndDropPart>())
            {
                ActiveSet.Body.GetComponent<DragAndDropPart>().StartMotor();
            }
            TimeRaceStarted = Time.timeSinceLevelLoad;
            state = GameState.RaceTime;
            RaceButton.GetComponentInChildren<TextMeshProUGUI>().text = "Give Up :(";

            // Starting each part's motor also locks it against further dragging.
            foreach (DragAndDropPart item in ActiveSet.Parts)
            {
                item.StartMotor();
                item.transform.position = RaceStartPosition.position;
            }
        }
    }

    IEnumerator GenerateNext()
    {
        // Switching to Interim before clearing ActiveSet keeps Update, RaceTime and ResetParts
        // from using it while it is null.
        state = GameState.Interim;
        foreach (DragAndDropPart item in ActiveSet.Parts)
        {
            Destroy(item.gameObject, 5); 
            item.StartMotor();
        }
       
        Destroy(ActiveSet.Body.gameObject, 5);
        // The body still exists here because its destruction is delayed by 5 seconds.
        ActiveSet.Body.rigidbody2D.isKinematic = true;
        ActiveSet = null;
        yield return new WaitForSeconds(5);
        FixedRobots++;
        ScoreText.text = "Completed Robots: " + FixedRobots;

        ActiveSet = new PartSet();

        ActiveSet.Body = Instantiate(ValidRoots[Random.Range(0, ValidRoots.Count)]);
        ActiveSet.Body.GetComponent<Rigidbody2D>().isKinematic = true;
        ActiveSet.Parts = new List<DragAndDropPart>();

        // The upper bound is drawn again each time the condition is checked; with 3 attach points
        // each draw is between 2 and 5.
        for (int i = 0; i < Random.Range(ActiveSet.Body.AttachPoints.Count -1, ActiveSet.Body.AttachPoints.Count * 2); i++)
        {
            ActiveSet.Parts.Add(Instantiate(ValidParts[Random.Range(0, ValidParts.Count)],PartsBox.position,PartsBox.rotation));   
            // When a spawned prefab holds more than one DragAndDropPart, the second one found is
            // also tracked, so it must be attached too.
            if(ActiveSet.Parts[ActiveSet.Parts.Count - 1].GetComponentsInChildren<DragAndDropPart>().Length> 1)
            {
                ActiveSet.Parts.Add(ActiveSet.Parts[ActiveSet.Parts.Count - 1].GetComponentsInChildren<DragAndDropPart>()[1]);  
            }
        }
        // Integer Random.Range excludes its upper bound, so this always adds exactly one head
        // part.
        for (int i = 0; i < Random.Range(1,2); i++)
        {
            ActiveSet.Parts.Add(Instantiate(ValidHeadParts[Random.Range(0, ValidHeadParts.Count)],PartsBox.position,PartsBox.rotation));
            
        } 
        state = GameState.Assemble;
        // The camera returns to the origin, where the assembly area is.
        Camera.transform.position = new Vector3(0,0,-10);
        CurrentDistance = 0;
        RaceButton.GetComponentInChildren<TextMeshProUGUI>().text = "Race!";
    }
    public void ResetParts()
    {
        // In Assemble, every part returns to the box detached and at rest, and the body returns to
        // the origin as kinematic. If the body is itself a draggable part, it is detached and left
        // dynamic. During a race, the body returns to the start and the grace timer restarts.
        switch (state)
        {
            case GameState.Assemble:
                foreach (DragAndDropPart item in ActiveSet.Parts)
                {
                    item.transform.position = PartsBox.position;
                    item.transform.rotation = PartsBox.rotation;
                    item.Detach();
                    item.GetComponent<Rigidbody2D>().velocity = new Vector2();
                }
                ActiveSet.Body.rigidbody2D.velocity = new Vector2();
                ActiveSet.Body.rigidbody2D.isKinematic = true;
                ActiveSet.Body.transform.position = new Vector3();
                if (ActiveSet.Body.GetComponent<DragAndDropPart>())
                {
                    ActiveSet.Body.GetComponent<DragAndDropPart>().Detach();
                    ActiveSet.Body.rigidbody2D.isKinematic = false;

                }
            break;
            case GameState.RaceTime:
                ActiveSet.Body.transform.position = RaceStartPosition.position;
                ActiveSet.Body.transform.rotation = RaceStartPosition.rotation;
                TimeRaceStarted = Time.timeSinceLevelLoad;
                state = GameState.RaceTime;
            break;
        }
    }
}
