/*
 * Builds a maze on Awake from a seed mixed with the player's name. A depth-first carve over a grid
 * of booleans marks the walkable cells, then every cell gets a randomly chosen prefab from either
 * the walkable list or the obstacle list. The carve steps two cells at a time, opening the cell in
 * between, and keeps a stack of visited cells for backtracking, with random jumps back into it
 * that start new branches. Prefabs are placed in this object's local space, one unit per cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORMEZA
{
	public class Maze : MonoBehaviour
	{
		public float jumpChance = .1f;
		public int jumpMin = 2;
		public int jumpMax = 10;
		public MazeOption[] obstacleOptions;
		public MazeOption[] walkableObstacles;
		public Vector2Int size;
		public int seed;

		void Awake()
		{
			Generate();
		}

		public void Generate()
		{
			// Adding the name's number means different player names give different layouts from
			// the same seed.
			Random.InitState(seed + GetNameNum(GameManager.instance.playerName));

			List<Vector2Int> stack = new List<Vector2Int>();

			bool[,] data = new bool[size.x, size.y];

			// Both corners are opened up front. Carving starts at (0,1) and moves in steps of two,
			// so carved cells have even x and odd y.
			data[0,0] = true;
			data[data.GetLength(0) - 1,data.GetLength(1) - 1] = true;
			Vector2Int branchStart = new Vector2Int(0, 1);
			data[branchStart.x, branchStart.y] = true;

			while(true)
			{
				if(Random.value < jumpChance && stack.Count > 0)
				{
					// Example: with 5 entries, jumpMin 2 and jumpMax 10, Range(2,5) picks 2 to 4.
					// After the push the stack holds 6, so the carve resumes from index 4, 3 or 2.
					int stackBack = Random.Range(Mathf.Clamp(jumpMin, 1, stack.Count), Mathf.Clamp(jumpMax, 1, stack.Count));
					stack.Add(branchStart);
					branchStart = stack[stack.Count - stackBack];
				}

				(bool up, bool right, bool down, bool left) = GetDirs(data, branchStart);

				int availableDirs = ((up == true) ? 1 : 0) + ((right == true) ? 1 : 0) + ((down == true) ? 1 : 0) + ((left == true) ? 1 : 0);

				if(availableDirs <= 0)
				{
					if(stack.Count > 0)
					{
						branchStart = stack[stack.Count - 1];
						
						stack.RemoveAt(stack.Count - 1);
					}
					else
					{
						break;
					}
				}
				else
				{
					// Each open direction, checked in the order up, right, down, left, uses up one
					// count of selected. For example, with only right and left open and selected
					// 1, right consumes it and left is carved.
					int selected = Random.Range(0, availableDirs);

					if(up == true)
					{
						if(selected > 0)
						{
							selected--;
						}
						else
						{
							data[branchStart.x, branchStart.y + 1] = true;
							data[branchStart.x, branchStart.y + 2] = true;

							stack.Add(branchStart);

							branchStart += Vector2Int.up * 2;
							continue;
						}
					}


					if(right == true)
					{
						if(selected > 0)
						{
							selected--;
						}
						else
						{
							data[branchStart.x + 1, branchStart.y] = true;
							data[branchStart.x + 2, branchStart.y] = true;

							stack.Add(branchStart);

							branchStart += Vector2Int.right * 2;
							continue;
						}
					}


					if(down == true)
					{
						if(selected > 0)
						{
							selected--;
						}
						else
						{
							data[branchStart.x, branchStart.y - 1] = true;
							data[branchStart.x, branchStart.y - 2] = true;

							stack.Add(branchStart);

							branchStart += Vector2Int.down * 2;
							continue;
						}
					}


					if(left == true)
					{
						data[branchStart.x - 1, branchStart.y] = true;
						data[branchStart.x - 2, branchStart.y] = true;

						stack.Add(branchStart);

						branchStart += Vector2Int.left * 2;
						continue;
					}

				}
			}

			BuildObs(data);
		}

		private (bool up, bool right, bool down, bool left) GetDirs(bool[,] data, Vector2Int start)
		{
			// A move needs the cell two steps away to be inside the grid and not yet carved; for
			// example, y < height - 2 keeps y + 2 in bounds.
			bool up = start.y < data.GetLength(1) - 2 && !data[start.x, start.y + 2];
			bool right = start.x < data.GetLength(0) - 2 && !data[start.x + 2, start.y];
			bool down = start.y > 1 && !data[start.x, start.y - 2];
			bool left = start.x > 1 && !data[start.x - 2, start.y];

			return (up, right, down, left);
		}

		private void BuildObs(bool[,] data)
		{
			int[] obsCounts = new int[obstacleOptions.Length];
			int[] walkableCounts = new int[walkableObstacles.Length];

			for(int i = 0; i < data.GetLength(0); i++)
			{
				for(int j = 0; j < data.GetLength(1); j++)
				{
					if(!data[i, j])
					{
						ChooseObstacle(obstacleOptions, obsCounts, new Vector3Int(i, 0, j));
					}
					else
					{
                        ChooseObstacle(walkableObstacles, walkableCounts, new Vector3Int(i, 0, j));
                    }
				}
			}


		}

		private void ChooseObstacle(MazeOption[] options, int[] counts, Vector3Int pos)
		{
			float val = Random.value;
			float cumulativeChance = 0f;
			for(int i = 0; i < options.Length; i++)
			{
				// Options with max 0 or less are unlimited, and capped options that are full drop
				// out of the running total.
				if(options[i].max <= 0 || counts[i] < options[i].max)
				{
					cumulativeChance += options[i].chance;

					// Example: chances 0.3 and 0.5 with val 0.6 pick the second option, while val
					// 0.9 exceeds the 0.8 total and the cell gets nothing.
					if(val < cumulativeChance)
					{
						Instantiate(options[i].prefab, (options[i].child == true) ? transform : null).transform.position = transform.TransformPoint((Vector3)pos + options[i].offset);
						counts[i]++;
						break;
					}
				}
			}
		}

		private int GetNameNum(string name)
		{
			int res = 0;
			foreach(var c in name)
			{
				// Each character counts as a base-26 digit from 'A', so "AB" gives 1. Long names
				// wrap around under C#'s default unchecked arithmetic.
				res = res * 26 + (c - 'A');
			}
			return res;
		}
    }
}
