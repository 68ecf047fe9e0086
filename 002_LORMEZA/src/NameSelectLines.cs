/*
 * Draws a typed name as a path through 3D fans of lines. Each accepted letter picks one of 27
 * branches at the current tip, thickens it, shrinks the others and spawns a new fan at its end.
 * Branch pushes the chosen rotation onto a stack, so later fans follow the composed rotations. It
 * also queues camera and sphere targets that Update visits in order. Input is limited to 14
 * uppercase letters, and UpdateStats derives HP and the offense, defense and utility tallies from
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class NameSelectLines : MonoBehaviour
{
    public Vector3 startPt;
    public float straightLength = 10;
    public float yawAngle = 15;
    public float pitchAngle = 20;
    public float branchLength;
    public LineRenderer linePrefab;
    /// <summary>
    /// Starts at -1 so the first MakeBranchingLines call raises it to 0. lrs[level] is always the
    /// fan at the current tip.
    /// </summary>
    int level = -1; //0 = the first level of branches

    private Vector3 lineDir = Vector3.right;
    public AnimationCurve cameraZoomCurve;
    public float transitionTime = 2;
    public Vector3 OldCameraLookDir = Vector3.forward + Vector3.right * 10;
    public Quaternion oldCameraRot = Quaternion.identity;
    public Vector3 newCameraLookDir = Vector3.forward * 10;

    public GameObject movingSphere;


    List<List<LineRenderer>> lrs = new List<List<LineRenderer>>();
    Stack<LineRenderer> chosenPath = new Stack<LineRenderer>();
    Stack<Quaternion> rotations = new Stack<Quaternion>();



    public TMP_InputField nameInput;
    private string lastNameState = "";

    private float timer;
    Queue<Vector3> CameraPts = new Queue<Vector3>();
    Queue<Quaternion> CameraRots = new Queue<Quaternion>();
    Queue<Vector3> DotPts = new Queue<Vector3>();
    Vector3 lastNode;
    Vector3 destNode;

    Vector3 nextCameraPt = Vector3.back * 10;
    Vector3 nextDotPt = Vector3.back * 10;
    Quaternion nextCameraRot = Quaternion.identity;

    char[] offenseLetters = { 'A','B','C','D','E','F','G','H','I'};
    char[] defenseLetters = { 'J','K','L','M','N','O','P','Q','R' };
    char[] utilityLetters = { 'S','T','U','V','W','X','Y','Z'};

    public TextMeshProUGUI HPDisplay;
    public TextMeshProUGUI DefenseDisplay;
    public TextMeshProUGUI OffenseDisplay;
    public TextMeshProUGUI UtilityDisplay;

    void Start()
    {
        UpdateStats("");
        // Returning '\0' rejects the character. Typing stops once the text already holds 14
        // characters, lowercase letters are uppercased, and anything outside A–Z is refused.
        nameInput.onValidateInput += delegate (string s, int i, char c)
        {
            if (s.Length >= 14)
                return '\0';
            c = char.ToUpper(c);
            if (c < 'A' || c > 'Z')
                return '\0';
            return c;
        };

        lrs = new List<List<LineRenderer>>();
        Vector3 nodePt = startPt + lineDir * straightLength;
        LineRenderer lr = Instantiate(linePrefab);
        lr.SetPosition(0, startPt);
        lr.SetPosition(1, nodePt );
        nextCameraPt = nodePt + Vector3.back * 10;
        nextDotPt =   nodePt;

        // The starting trunk gets the same fourfold width as a chosen branch.
        float width = lr.startWidth * 4;
        lr.startWidth = width;
        lr.endWidth = width;

        lastNode = startPt - OldCameraLookDir;
        destNode = nodePt - OldCameraLookDir;

        MakeBranchingLines(nodePt);
    }

    void MakeBranchingLines(Vector3 nodePt)
    {
        level++;
        //break line into 27 different segments, divided by up down yaw right by pitch angle
        //add new list to lrs at level index to holds the line renderers created on this call
        lrs.Add(new List<LineRenderer>());
        //an index i represents its position relative by increments in pitch (angle of increase/decrease) and yaw (angle of left/right)
        for (int i = 0; i < 27; i++)
        {
            //create a line renderer at this index's position
            LineRenderer nextLine = Instantiate(linePrefab);
            // i / 9 gives 0, 1 or 2, for a first angle of -1, 0 or +1 times pitchAngle. (i % 9) -
            // 4.5 spans -4.5 to 3.5 times yawAngle. With defaults, i = 13 gives 0 and -7.5
            // degrees. These become the Euler y (about up) and z (about forward) angles.
            float pitch = (i / 9 - 1) * pitchAngle;
            float yaw = ((i % 9) - 4.5f) * yawAngle;
            Quaternion rotation = Quaternion.Euler(0,pitch, yaw) ;
            // Applying the composed path rotation first makes each new fan point along the path
            // chosen so far.
            Vector3 newDir = GetFullRotation() * rotation * lineDir;
            nextLine.SetPosition(0, nodePt);
            nextLine.SetPosition(1, nodePt + newDir * branchLength);

            lrs[level].Add(nextLine);
        }
    }
    /// <summary>
    /// A Stack enumerates newest first, so the product is newest * … * oldest. Applied to a vector,
    /// the oldest rotation therefore acts first.
    /// </summary>
    Quaternion GetFullRotation()
    {
        Quaternion result = Quaternion.identity;
        foreach (var rotation in rotations)
        {
            result *= rotation;
        }
        return result;
    }
    void Branch(char letter)
    {
        // 'A' maps to 0 and 'Z' to 25, matching the fan index i used in MakeBranchingLines.
        int branchNumber = char.ToUpper(letter) - 'A';
        for (int i = 0; i < lrs[level].Count; i++)
        {
            var lr = lrs[level][i];
            if (i == branchNumber)
            {
                // Uses the same formula as MakeBranchingLines, so the pushed rotation matches the
                // chosen line's offset.
                float pitch = (i / 9 - 1) * pitchAngle;
                float yaw = ((i % 9) - 4.5f) * yawAngle;
                rotations.Push(Quaternion.Euler(0, pitch, yaw));

                OldCameraLookDir = newCameraLookDir;
                // Recomputed after the push so the camera looks along the new branch.
                newCameraLookDir = GetFullRotation() * (Vector3.forward * 10);
                float width = lr.startWidth * 4;
                lr.startWidth = width;
                lr.endWidth = width;

                chosenPath.Push(lr);
            }
            else
            {
                StartCoroutine(ShrinkLine(lr));
                // Losing lines halve their width and retract to their start over about two
                // seconds.
                float width = lr.startWidth * .5f;
                lr.startWidth = width;
                lr.endWidth = width;
            }
        }
        lastNode = transform.position;
        oldCameraRot = transform.rotation;
        // Reads lrs[level] before the next line raises level. The camera target sits back from the
        // new tip along newCameraLookDir.
        CameraPts.Enqueue(lrs[level][branchNumber].GetPosition(1) - newCameraLookDir);
        DotPts.Enqueue(lrs[level][branchNumber].GetPosition(1));
        MakeBranchingLines(lrs[level][branchNumber].GetPosition(1));
        CameraRots.Enqueue(GetFullRotation());

    }

    /// <summary>
    /// MoveTowards lands exactly on its target, so the equality test passes once a point is
    /// reached. The next queued point is then taken, making the camera and sphere visit queued
    /// points one after another at 30 units per second, with the camera turning at 140 degrees per
    /// second.
    /// </summary>
    void Update()
    {
        timer += Time.deltaTime;
        var value = cameraZoomCurve.Evaluate(timer / transitionTime);

        // Branch enqueues one point and one rotation together, so dequeuing both keeps them
        // paired.
        if (transform.position == nextCameraPt && CameraPts.Count > 0)
        {
            nextCameraPt = CameraPts.Dequeue();
            nextCameraRot = CameraRots.Dequeue();
        }
        else
        {
            transform.position = Vector3.MoveTowards(transform.position, nextCameraPt,30 * Time.deltaTime);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, nextCameraRot, 140 * Time.deltaTime);
        }

        if (movingSphere.transform.position == nextDotPt && DotPts.Count > 0) 
        {
            nextDotPt = DotPts.Dequeue();
        }
        else
        {
            movingSphere.transform.position = Vector3.MoveTowards(movingSphere.transform.position, nextDotPt, 30 * Time.deltaTime);
        }
    }

    /// <summary>
    /// Only growing text branches, using its last character. Deleting letters updates the stats and
    /// lastNameState without retracting the path.
    /// </summary>
    public void UpdateFromTextChange()
    {
        var text = nameInput.text;
        UpdateStats(text);
        if (text.Length > lastNameState.Length)
        {
            Branch(text[text.Length - 1]);
        }
        lastNameState = text;
    }

    /// <summary>
    /// Time advances by deltaTime / 2, so the end point reaches its start after about two seconds.
    /// </summary>
    IEnumerator ShrinkLine(LineRenderer lr)
    {
        var time = 0f;
        var endPt = lr.GetPosition(1);
        while (time < 1)
        {
            lr.SetPosition(1, Vector3.Lerp(endPt, lr.GetPosition(0), time));
            time += Time.deltaTime / 2;
            yield return null;
            
        }
    }
    /// <summary>
    /// Grows the line from its start to its end over about a third of a second, then snaps to the
    /// exact end.
    /// </summary>
    IEnumerator GrowLine(LineRenderer lr)
    {
        var time = 0f;
        var endPt = lr.GetPosition(1);
        while (time < 1)
        {
            lr.SetPosition(1, Vector3.Lerp( lr.GetPosition(0), endPt, time));
            time += Time.deltaTime * 3;
            yield return null;

        }
        lr.SetPosition(1, endPt);
    }

    /// <summary>
    /// HP starts at 15 and drops by one per letter. For "JAZ", that gives HP 12 with offense,
    /// defense and utility each at 1.
    /// </summary>
    void UpdateStats(string name)
    {
        int offenseTally = 0, defenseTally = 0, UtilityTally = 0;
        int HPTally = 15;
        foreach (var letter in name)
        {
            HPTally--;
            if (offenseLetters.Contains(letter))
            {
                offenseTally++;
            }
            if( defenseLetters.Contains(letter))
            {
                defenseTally++;
            }
            if (utilityLetters.Contains(letter))
            {
                UtilityTally++;
            }
        }
        HPDisplay.SetText(HPTally.ToString());
        OffenseDisplay.SetText(offenseTally.ToString());
        DefenseDisplay.SetText(defenseTally.ToString());
        UtilityDisplay.SetText(UtilityTally.ToString());
    }
}
