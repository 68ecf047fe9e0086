/*
 * Draws a branching line tree for name entry and moves a sphere along it. Each NameTreeLevel holds
 * 27 branch lines fanned from one node, plus a straight line leaving the chosen branch's tip.
 * Branch and BackUp only queue moves; Update starts one queued NameTreeLevel coroutine at a time
 * and waits for FinishMove to clear currentMovingLevel. A forward move places the level's straight
 * line, adds the next level at its end and tweens the sphere there, while a backward move returns
 * the sphere to the node and removes the following level. LateUpdate keeps this object 10 units
 * behind the sphere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LORMEZA
{
    public class NewNameSelectLine : MonoBehaviour
    {
        //inspector ref stuff
        public Vector3 startPt;
        public GameObject movingSphere;
        public LineRenderer linePrefab;
        public NameSelectController nameSelectController;

        //creation settings
        public float straightLength = 10;
        public float branchLength = 5;
        public float angleBetweenPaths = 5;
        public float shrinkTime = .5f;
        public float sphereMoveTime = 2;
        public float shrunkWidth = .03f;
        public float baseWidth = .05f;
        public float hightlightWidth = .1f;
        public float selectedWidth = .2f;
        public Color highlightedColor = Color.green;
        /// <summary>
        /// Fully transparent green, used as the end colour of branches that are not highlighted.
        /// </summary>
        public Color unhighlightedColor = new Color(0, 1, 0, 0);

        //letter choice sets:
        char[] offenseLetters = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I' };
        char[] defenseLetters = new char[] { 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R' };
        char[] utilityLetters = new char[] { 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };


        //current choices and variables;
        List<NameTreeLevel> chosenPath = new List<NameTreeLevel>();
        /// <summary>
        /// currentLine is the branch the sphere is travelling on; HighlightLine keeps it
        /// highlighted whatever index it is given, and FinishMove clears it.
        /// </summary>
        [NonSerialized]
        public LineRenderer currentLine = null;
        /// <summary>
        /// true means forward and false means back; Branch and BackUp fill it at once, and Update
        /// drains one entry each time no move is running.
        /// </summary>
        Queue<bool> moveQueue = new Queue<bool>();
        /// <summary>
        /// currentMovingLevel is non-null while a level's coroutine runs; Update starts nothing
        /// until FinishMove sets it back to null.
        /// </summary>
        [NonSerialized]
        public NameTreeLevel currentMovingLevel;

        /// <summary>
        /// currentLevel counts moves already started and lags lockedLevel while moves wait in
        /// moveQueue; two quick Branch calls make lockedLevel 2 at once, but currentLevel reaches 2
        /// only after the first move finishes.
        /// </summary>
        int currentLevel = 0;
        int lockedLevel = 0;

        // Start is called before the first frame update
        void Start()
        {
            UpdateStats("");

            // The starting segment runs straightLength to the right of startPt and ends where
            // InitLevel places the first node.
            Vector3 startEndPt = startPt + Vector3.right * straightLength;

            LineRenderer startLine = Instantiate(linePrefab);

            startLine.SetPosition(0, startPt);
            startLine.SetPosition(1, startEndPt);
            startLine.startWidth = selectedWidth;
            startLine.endWidth = selectedWidth;

            InitLevel();
        }

        /// <summary>
        /// Walks name once, counting characters from each letter set in local tallies and lowering
        /// hits by one per character.
        /// </summary>
        void UpdateStats(string name)
        {
            int offense = 0;
            int defense = 0;
            int utility = 0;

            int hits = 15;

            for (int i = 0; i < name.Length; i++)
            {
                char letter = name[i];

                hits--;

                if (offenseLetters.Contains(letter))
                    offense++;
                if (defenseLetters.Contains(letter))
                    defense++;
                if (utilityLetters.Contains(letter))
                    utility++;
            }
        }

        List<LineRenderer> MakeBranchingLines(Vector3 nodePt, int selected)
        {
            List<LineRenderer> pathLines = new List<LineRenderer>();
            for (int i = 0; i < 27; i++)//include the backspace as an option
            {
                LineRenderer thisBranchLine = Instantiate(linePrefab);
                // The fan starts at -(angleBetweenPaths * 27 / 2); with the default 5 that is
                // -67.5°, so branch 0 sits at -67.5° and branch 26 at 62.5°, in 5° steps.
                float angle = -(angleBetweenPaths * 27 / 2) + angleBetweenPaths * i;
                // Rotates Vector3.right about the z axis, so the branches fan out in the XY plane.
                Vector3 angleHeading = Quaternion.Euler(Vector3.forward * angle) * Vector3.right;
                thisBranchLine.SetPosition(0, nodePt);
                thisBranchLine.SetPosition(1, nodePt + angleHeading * branchLength);
                thisBranchLine.startWidth = baseWidth;
                thisBranchLine.endWidth = baseWidth;
                thisBranchLine.endColor = i == selected ? highlightedColor : unhighlightedColor;
                pathLines.Add(thisBranchLine);
            }
            // Restyles all 27 lines with index 26 highlighted, so this call, not the selected
            // argument, sets the final widths and colours.
            HighlightLine(26, pathLines);
            return pathLines;
        }

        /// <summary>
        /// should be used when switching to a new branching level.
        /// </summary>
        public void ChangeHighlight(int newIndex)
        {
            // Acts only when a level exists at lockedLevel, the level the next Branch will move
            // through; the stored choice is what MakeStraightLine and the coroutines then use.
            if (chosenPath.Count > lockedLevel)
            {
                if(chosenPath.Count > 0)
                    chosenPath[lockedLevel].chosenBranch = newIndex;

                HighlightLine(newIndex, chosenPath[lockedLevel].branches);
            }
        }

        /// <summary>
        /// Lines at index and the currentLine get the highlight width and opaque colour; every
        /// other line gets baseWidth and the transparent end colour.
        /// </summary>
        public void HighlightLine(int index, List<LineRenderer> branches)
        {
            for (int i = 0; i < branches.Count; i++)
            {
                branches[i].startWidth = (i == index || branches[i] == currentLine) ? hightlightWidth : baseWidth;
                branches[i].endWidth = (i == index || branches[i] == currentLine) ? hightlightWidth : baseWidth;
                branches[i].endColor = (i == index || branches[i] == currentLine) ? highlightedColor : unhighlightedColor;

            }
        }

        /// <summary>
        /// Does nothing before the first forward move; otherwise the backward move is queued and
        /// played back later in Update.
        /// </summary>
        public void BackUp(char prevLetter)
        {
            // lockedLevel counts forward requests minus backward ones, so it never drops below 0.
            if (lockedLevel > 0)
            {
                lockedLevel--;
                moveQueue.Enqueue(false);
            }
        }

        public void Branch(char letter)
        {
            // Forward requests are capped at letterSelects.Count; further calls are ignored.
            if (lockedLevel < nameSelectController.letterSelects.Count)
            {
                moveQueue.Enqueue(true);
                lockedLevel++;
            }
        }

        void InitLevel()
        {
            NameTreeLevel nextLevel = new NameTreeLevel();

            Vector3 nodePt;
            // The first node sits at the end of the starting segment, so startPt (0,0,0) with
            // straightLength 10 gives (10,0,0); later nodes sit at the end of the previous level's
            // straight line.
            if (chosenPath.Count == 0) // init case
            {
                nodePt = startPt + (Vector3.right * straightLength);
            }
            else
            {
                // the previous level endpoint
                nodePt = chosenPath[chosenPath.Count - 1].straight.GetPosition(1);
            }

            // the branch line locations for this level
            nextLevel.branches = MakeBranchingLines(nodePt, 26);
            // Branch 26, the last of the fan, is the default choice for a new level.
            nextLevel.chosenBranch = 26;

            //straight line for this level
            MakeStraightLine(nextLevel);

            // Levels are appended in depth order, so a chosenPath index lines up with currentLevel
            // and lockedLevel.
            chosenPath.Add(nextLevel);
        }

        // Update is called once per frame
        void Update()
        {
            // A coroutine runs up to its first yield inside StartCoroutine, so currentMovingLevel
            // is already set before this Update returns and a second move cannot start on the next
            // frame.
            if (currentMovingLevel == null)
            {
                if (moveQueue.Count > 0)
                {
                    bool moveForward = moveQueue.Dequeue();
                    // moving forward
                    if (moveForward)
                    {
                        if (currentLevel < nameSelectController.letterSelects.Count)
                        {
                            // With 8 letter selects, the move through level index 7 is the last
                            // one and extends the straight line.
                            bool lastOne = currentLevel == nameSelectController.letterSelects.Count - 1;
                            StartCoroutine(chosenPath[currentLevel].MoveForward(this, lastOne));
                            currentLevel++;
                        }
                    }
                    else // moving backward
                    {
                        if (currentLevel > 0)
                        {
                            // Decrementing first makes the backward move replay the level the
                            // sphere last moved through.
                            currentLevel--;
                            StartCoroutine(chosenPath[currentLevel].BackUp(this));
                        }
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // Runs after Update and keeps this object offset by 10 units along -z from the sphere.
            transform.position = movingSphere.transform.position + Vector3.back * 10;
        }

        /// <summary>
        /// Rebuilt from the current chosenBranch on each call, so a changed choice moves the
        /// straight line to the new branch's tip.
        /// </summary>
        public void MakeStraightLine(NameTreeLevel level, bool lastOne = false)
        {
            if (level.straight == null)
                level.straight = Instantiate(linePrefab);

            Vector3 startPos = level.branches[level.chosenBranch].GetPosition(1);
            level.straight.startWidth = selectedWidth;
            level.straight.endWidth = selectedWidth;
            level.straight.SetPosition(0, startPos);

            Vector3 straightEndPt = startPos + Vector3.right * straightLength;

            if (lastOne)
            {
                // The guard stops repeated calls, such as the two made in MoveForward, from adding
                // more than one extra point.
                if (level.straight.positionCount < 3)
                    level.straight.positionCount += 1;

                level.straight.SetPosition(2, straightEndPt + Vector3.right * 50);
            }

            level.straight.SetPosition(1, straightEndPt);
        }

        public void ClearAfter(NameTreeLevel level)
        {
            // Removes only the last level, and only when the given level is not itself the last
            // one; the backward move uses this to drop the level built on its way forward.
            int levelIndex = chosenPath.IndexOf(level);
            if (levelIndex != -1 && levelIndex < chosenPath.Count - 1)
            {
                chosenPath[chosenPath.Count - 1].Clear();
                chosenPath.RemoveAt(chosenPath.Count - 1);
            }
        }

        public void BuildAfter(NameTreeLevel level)
        {
            int levelIndex = chosenPath.IndexOf(level);
            // Builds a new level only when the given level is the last one, so moving forward
            // again through a level that already has a successor adds nothing.
            if (levelIndex != -1 && levelIndex >= chosenPath.Count - 1)
            {
                InitLevel();
            }
        }

        /// <summary>
        /// Clearing both fields lets Update start the next queued move and stops HighlightLine from
        /// forcing the travelled branch on.
        /// </summary>
        public void FinishMove()
        {
            currentLine = null;
            currentMovingLevel = null;
        }
    }

    /// <summary>
    /// One depth of the tree: branches holds the 27 fan lines, straight is the line leaving the
    /// chosen branch's tip, and chosenBranch is the index both coroutines follow.
    /// </summary>
    public class NameTreeLevel
    {
        public List<LineRenderer> branches;
        public LineRenderer straight;
        public int chosenBranch;

        /// <summary>
        /// Runs in two legs of sphereMoveTime each: first to the straight line's start, which is
        /// the chosen branch's tip, then to the branch's start at the node. Linear easing makes
        /// each wait match its tween.
        /// </summary>
        public IEnumerator BackUp(NewNameSelectLine line)
        {
            line.currentMovingLevel = this;

            line.currentLine = branches[chosenBranch];

            line.movingSphere.transform.DOMove(straight.GetPosition(0), line.sphereMoveTime).SetEase(Ease.Linear);

            yield return new WaitForSeconds(line.sphereMoveTime);

            line.movingSphere.transform.DOMove(branches[chosenBranch].GetPosition(0), line.sphereMoveTime).SetEase(Ease.Linear);

            yield return new WaitForSeconds(line.sphereMoveTime);

            // On arrival this frees Update, removes the following level and redraws the highlights
            // now that currentLine is null.
            line.FinishMove();
            line.ClearAfter(this);
            line.HighlightLine(chosenBranch, branches);
        }

        /// <summary>
        /// The straight line is placed first because BuildAfter, through InitLevel, reads its end
        /// point as the next level's node.
        /// </summary>
        public IEnumerator MoveForward(NewNameSelectLine line, bool lastOne)
        {
            line.MakeStraightLine(this, lastOne);

            line.currentMovingLevel = this;
            // The last level gets no successor.
            if(!lastOne)
                line.BuildAfter(this);

            line.currentLine = branches[chosenBranch];

            line.movingSphere.transform.DOMove(branches[chosenBranch].GetPosition(1), line.sphereMoveTime).SetEase(Ease.Linear);

            yield return new WaitForSeconds(line.sphereMoveTime);

            // Placed again before the second leg so the sphere heads to the straight end of the
            // current chosenBranch.
            line.MakeStraightLine(this, lastOne);

            line.movingSphere.transform.DOMove(straight.GetPosition(1), line.sphereMoveTime).SetEase(Ease.Linear);

            yield return new WaitForSeconds(line.sphereMoveTime);

            line.FinishMove();
        }

        /// <summary>
        /// Destroys every GameObject owned by this level, so the level must not be used afterwards.
        /// </summary>
        public void Clear()
        {
            foreach (var branch in branches)
            {
                GameObject.Destroy(branch.gameObject);
            }
            GameObject.Destroy(straight.gameObject);

        }
    }

    /// <summary>
    /// Can be used for backward or forward.
    /// </summary>
    public class NameTreeMove
    {
        public bool forward;
        public int index;

        public NameTreeMove(bool forward, int index)
        {
            this.forward = forward;
            this.index = index;
        }
    }

}
