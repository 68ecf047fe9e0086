/*
 * Shows one randomly chosen Yarn node on a sign. Start picks the node and hands it to runDialogue.
 * A coroutine then waits for the shared dialogue runner to be free, runs the node with this object
 * as the only view, and puts the old views back. Only the first line is shown, and every line is
 * reported finished at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Yarn.Unity;

namespace LORMEZA
{
	public class RandomSign : DialogueViewBase
	{
		public string[] nodes;
		public RunDialogue runDialogue;
		public TMP_Text text;
		bool firstLineSet = false;

		public FontSizeLengthThreshold[] sizeThresholds;

		public void Start()
		{
			string selectedNode = nodes[Random.Range(0, nodes.Length)];
			runDialogue.startNode = selectedNode;
			StartCoroutine(InjectYarnText(selectedNode));
		}

		public override void RunLine(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
		{
			StopAllCoroutines();

			if(firstLineSet == false)
			{
				text.SetText(dialogueLine.TextWithoutCharacterName.Text);
				if(sizeThresholds != null && sizeThresholds.Length > 0)
				{
					// Thresholds are scanned from last to first, and the first length exceeded
					// sets the size, so they need ascending lengths. With {20,8},{40,6}, 50
					// characters give 6, 30 give 8, and 10 keep the current size.
					for(int i = sizeThresholds.Length - 1; i >= 0; i--)
					{
						if(dialogueLine.TextWithoutCharacterName.Text.Length > sizeThresholds[i].stringLength)
						{
							text.fontSize = sizeThresholds[i].fontSize;
							break;
						}
					}
				}

				firstLineSet = true;
			}

			onDialogueLineFinished();
		}

		IEnumerator InjectYarnText(string node)
		{
			yield return null;
			while(GameManager.instance.dialogueRunner.IsDialogueRunning)
				yield return null;
			
			var oldViews = GameManager.instance.dialogueRunner.dialogueViews;
			GameManager.instance.dialogueRunner.SetDialogueViews(new DialogueViewBase[] { this });
			GameManager.instance.dialogueRunner.StartDialogue(node);
			GameManager.instance.dialogueRunner.dialogueViews = oldViews;
		}
	}
}
