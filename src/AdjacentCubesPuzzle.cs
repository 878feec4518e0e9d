/*
 * Runs a puzzle where the player lifts a cube out of a grid cell and drops it into a free one,
 * then checks whether the groups of touching cubes have the sizes the level asks for. process
 * drives everything: Up events pick a source cube and a target cell, and Update events animate the
 * move in three stages, rebuild each cube's neighbours and group count, turn the dials to show
 * those counts and test the solution. layout is shared by selection and animation and marks
 * occupied cells with 1 and free cells with 0. save and load stream the whole state in one fixed
 * order, so the two must change together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class AdjacentCubesPuzzle
{
	/// <summary>
	/// Cell positions that cubes sit in; the distance between grid[0,0] and grid[0,1] also sets how
	/// close two cubes must be to count as touching.
	/// </summary>
	private Element[,] grid;
	private Element[] buttons;
	private Element[] rotators;
	/// <summary>
	/// Tappable cells, indexed with the same i, j as grid and layout.
	/// </summary>
	private Element[,] selects;

	/// <summary>
	/// For each cube, the indices of cubes one cell spacing away; rebuilt on every Update.
	/// </summary>
	private List<int>[] adjacents;
	/// <summary>
	/// For each cube, how many other cubes are reachable through touching neighbours, so its group
	/// size minus one; also picks the dial position.
	/// </summary>
	private int[] counts;

	private int[,] layout;

	/// <summary>
	/// Required group sizes, supplied by registerSolution.
	/// </summary>
	private int[] solutions;

	/// <summary>
	/// While true, taps are ignored and the solution is not checked.
	/// </summary>
	public bool animating;

	public bool solved;

	/// <summary>
	/// Index into buttons of the cube being moved, or -1 when none is picked.
	/// </summary>
	private int id;

	/// <summary>
	/// Cell the cube leaves and cell it goes to; each pair stays -1 until chosen.
	/// </summary>
	private int iSource;
	private int jSource;
	private int iTarget;
	private int jTarget;

	/// <summary>
	/// Stages of one move: lift out of the cell, slide across, press into the target.
	/// </summary>
	enum DentedState
	{
		Outdent,
		Move,
		Indent
	};

	DentedState state;

	Hotspot[] dialHotspots;

	public AdjacentCubesPuzzle(Element[,] grid, Element[,] selects, Element[] buttons, Element[] rotators, int[,] layout)
	{
		this.grid = grid;
		this.buttons = buttons;
		this.rotators = rotators;
		this.selects = selects;
		this.layout = layout;

		id = -1;

		iSource = jSource = -1;
		iTarget = jTarget = -1;

		state = DentedState.Outdent;

		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].animateMaterialTo = 1;
		}

		adjacents = new List<int>[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			adjacents[i] = new List<int>();
		}
		counts = new int[buttons.Length];

		// Six dial positions; targetHotspot in process only ever uses indices 0 to 5.
		dialHotspots = LevelBase.regularHotspots(6);
	}

	/// <summary>
	/// Reads fields in the exact order save writes them. The stored sizes only act as presence
	/// flags, with -1 meaning absent; the loops run over the arrays already held, filling them in
	/// place.
	/// </summary>
	public void load(BinaryReader reader)
	{
		int width = reader.ReadInt32();
		int height = reader.ReadInt32();
		if (width != -1 && height != -1)
		{
			for (int i = 0; i < grid.GetLength(0); i++)
			{
				for (int j = 0; j < grid.GetLength(1); j++)
				{
					grid[i, j] = CameraControls.readElement(reader);
				}
			}
		}

		int buttonsLength = reader.ReadInt32();
		if (buttonsLength != -1)
		{
			for (int i = 0; i < buttonsLength; i++)
			{
				buttons[i] = CameraControls.readElement(reader);
			}
		}

		int rotatorsLength = reader.ReadInt32();
		if (rotatorsLength != -1)
		{
			for (int i = 0; i < rotatorsLength; i++)
			{
				rotators[i] = CameraControls.readElement(reader);
			}
		}

		int selectsWidth = reader.ReadInt32();
		int selectsHeight = reader.ReadInt32();
		if (selectsWidth != -1 && selectsHeight != -1)
		{
			for (int i = 0; i < selects.GetLength(0); i++)
			{
				for (int j = 0; j < selects.GetLength(1); j++)
				{
					selects[i, j] = CameraControls.readElement(reader);
				}
			}
		}

		int countsLength = reader.ReadInt32();
		if (countsLength != -1)
		{
			for (int i = 0; i < countsLength; i++)
			{
				counts[i] = reader.ReadInt32();
			}
		}

		int layoutWidth = reader.ReadInt32();
		int layoutHeight = reader.ReadInt32();
		if (layoutWidth != -1 && layoutHeight != -1)
		{
			for (int i = 0; i < layout.GetLength(0); i++)
			{
				for (int j = 0; j < layout.GetLength(1); j++)
				{
					layout[i, j] = reader.ReadInt32();
				}
			}
		}

		int solutionsLength = reader.ReadInt32();
		if (solutionsLength != -1)
		{
			for (int i = 0; i < solutionsLength; i++)
			{
				// registerSolution must already have supplied this array, since it is filled
				// rather than created here.
				solutions[i] = reader.ReadInt32();
			}
		}

		animating = reader.ReadBoolean();

		solved = reader.ReadBoolean();

		id = reader.ReadInt32();

		iSource = reader.ReadInt32();
		jSource = reader.ReadInt32();
		iTarget = reader.ReadInt32();
		jTarget = reader.ReadInt32();

		state = (DentedState)reader.ReadInt32();

		int adjacentLength = reader.ReadInt32();
		Debug.Log("L " + adjacentLength);
		// Unlike the other arrays, adjacents is rebuilt at the stored length.
		adjacents = new List<int>[adjacentLength];
		for (int i = 0; i < adjacentLength; i++)
		{
			int listLength = reader.ReadInt32();
			Debug.Log("L2 " + listLength);

			adjacents[i] = new List<int>();
			for (int j = 0; j < listLength; j++)
			{
				adjacents[i].Add(reader.ReadInt32());
			}
		}
	}

	/// <summary>
	/// Writes -1 for each size of a null array so load can skip it; adjacents is written without a
	/// null check.
	/// </summary>
	public void save(BinaryWriter writer)
	{
		if (grid != null)
		{
			writer.Write(grid.GetLength(0));
			writer.Write(grid.GetLength(1));
			for (int i = 0; i < grid.GetLength(0); i++)
			{
				for (int j = 0; j < grid.GetLength(1); j++)
				{
					CameraControls.writeElement(writer, grid[i, j]);
				}
			}
		}
		else
		{
			writer.Write(-1);
			writer.Write(-1);
		}

		if (buttons != null)
		{
			writer.Write(buttons.Length);
			for (int i = 0; i < buttons.Length; i++)
			{
				CameraControls.writeElement(writer, buttons[i]);
			}
		}
		else
		{
			writer.Write(-1);
		}

		if (rotators != null)
		{
			writer.Write(rotators.Length);
			for (int i = 0; i < rotators.Length; i++)
			{
				CameraControls.writeElement(writer, rotators[i]);
			}
		}
		else
		{
			writer.Write(-1);
		}

		if (selects != null)
		{
			writer.Write(selects.GetLength(0));
			writer.Write(selects.GetLength(1));
			for (int i = 0; i < selects.GetLength(0); i++)
			{
				for (int j = 0; j < selects.GetLength(1); j++)
				{
					CameraControls.writeElement(writer, selects[i, j]);
				}
			}
		}
		else
		{
			writer.Write(-1);
			writer.Write(-1);
		}

		if (counts != null)
		{
			writer.Write(counts.Length);
			for (int i = 0; i < counts.Length; i++)
			{
				writer.Write(counts[i]);
			}
		}
		else
		{
			writer.Write(-1);
		}

		if (layout != null)
		{
			writer.Write(layout.GetLength(0));
			writer.Write(layout.GetLength(1));
			for (int i = 0; i < layout.GetLength(0); i++)
			{
				for (int j = 0; j < layout.GetLength(1); j++)
				{
					writer.Write(layout[i, j]);
				}
			}
		}
		else
		{
			writer.Write(-1);
			writer.Write(-1);
		}

		if (solutions != null)
		{
			writer.Write(solutions.Length);
			for (int i = 0; i < solutions.Length; i++)
			{
				writer.Write(solutions[i]);
			}
		}
		else
		{
			writer.Write(-1);
		}

		writer.Write(animating);

		writer.Write(solved);
		writer.Write(id);
		writer.Write(iSource);
		writer.Write(jSource);
		writer.Write(iTarget);
		writer.Write(jTarget);
		writer.Write((int)state);

		writer.Write(adjacents.Length);
		Debug.Log("WL " + adjacents.Length);
		for (int i = 0; i < adjacents.Length; i++)
		{
			writer.Write(adjacents[i].Count);
			Debug.Log("WL2 " + adjacents[i].Count);

			for (int j = 0; j < adjacents[i].Count; j++)
			{
				writer.Write(adjacents[i][j]);
			}
		}
	}

	public void process(InteractionEventType type)
	{
		if (solved)
		{
			return;
		}

		// Once the cube has left the Outdent stage, taps are ignored until it lands.
		if (state == DentedState.Move || state == DentedState.Indent)
		{
			animating = true;
		}

		if (type == InteractionEventType.Up)
		{
			// First tap: remember the tapped cell and find the cube standing in it.
			if (id == -1 && !animating)
			{
				for (int i = 0; i < selects.GetLength(0); i++)
				{
					for (int j = 0; j < selects.GetLength(1); j++)
					{
						if (selects[i, j].focused)
						{
							iSource = i;
							jSource = j;

							for (int k = 0; k < buttons.Length; k++)
							{
								// A cube belongs to the cell when their squared distance is within
								// 0.01 of zero; if several match, the last index wins.
								if (LevelBase.closeEnough((buttons[k].gameObject.transform.position - grid[iSource, jSource].gameObject.transform.position).sqrMagnitude, 0, 0.01f))
								{
									id = k;
								}
							}
						}
					}
				}
			}
			else if (id != -1 && iTarget == -1 && jTarget == -1)
			{
				// Second tap: tapping the lifted cube itself makes its own cell the target,
				// putting it back.
				if (buttons[id].focused)
				{
					iTarget = iSource;
					jTarget = jSource;
				}
				else
				{
					for (int i = 0; i < selects.GetLength(0); i++)
					{
						for (int j = 0; j < selects.GetLength(1); j++)
						{
							if (selects[i, j].focused)
							{
								// Only free cells are accepted, so a tap on an occupied cell
								// leaves the target unset and the cube keeps hovering.
								if (layout[i, j] == 0)
								{
									iTarget = i;
									jTarget = j;
								}
							}
						}
					}
				}
			}
		}

		if (type == InteractionEventType.Update)
		{
			if (id != -1)
			{
				Vector3 pos = Vector3.zero;

				if (state == DentedState.Outdent)
				{
					// Lifts the cube 2 units against the cell's forward axis; it hovers there
					// until a target is chosen and only then moves on.
					pos = grid[iSource, jSource].gameObject.transform.position + grid[iSource, jSource].gameObject.transform.forward * -2;
					buttons[id].gameObject.transform.position = Vector3.MoveTowards(buttons[id].gameObject.transform.position, pos,
						LevelTime.deltaTime * 10);

					LevelBase.stampNow(buttons[id], 1, 0, false);

					if (iTarget != -1 && jTarget != -1)
					{
						if (LevelBase.closeEnough((buttons[id].gameObject.transform.position - pos).sqrMagnitude, 0, 0.01f))
						{
							state = DentedState.Move;
						}
					}
				}
				else if (state == DentedState.Move)
				{
					// Slides at speed 17, faster than the lift and press at 10, staying at the
					// lifted height above the target cell.
					pos = grid[iTarget, jTarget].gameObject.transform.position + grid[iTarget, jTarget].gameObject.transform.forward * -2;
					buttons[id].gameObject.transform.position = Vector3.MoveTowards(buttons[id].gameObject.transform.position, pos,
						LevelTime.deltaTime * 17);

					if (LevelBase.closeEnough((buttons[id].gameObject.transform.position - pos).sqrMagnitude, 0, 0.01f))
					{
						state = DentedState.Indent;
					}
				}
				else if (state == DentedState.Indent)
				{
					pos = grid[iTarget, jTarget].gameObject.transform.position;
					buttons[id].gameObject.transform.position = Vector3.MoveTowards(buttons[id].gameObject.transform.position, pos,
						LevelTime.deltaTime * 10);

					LevelBase.stampNow(buttons[id], -1, 0, false);

					if (LevelBase.closeEnough((buttons[id].gameObject.transform.position - pos).sqrMagnitude, 0, 0.01f))
					{
						// Clearing the source before marking the target means a put-back into the
						// same cell still ends with that cell at 1.
						layout[iSource, jSource] = 0;
						layout[iTarget, jTarget] = 1;

						iSource = jSource = iTarget = jTarget = -1;
						id = -1;

						state = DentedState.Outdent;
					}
				}
			}
			else
			{
				// With no cube moving, animating stays true only while some dial has not reached
				// its position.
				animating = false;

				for (int i = 0; i < rotators.Length; i++)
				{
					int count = counts[i];
					// Counts above 4 share the last position: count 3 gives hotspot 3, counts 5
					// and 7 both give hotspot 5.
					int targetHotspot = count <= 4 ? count : 5;
					int rendered = LevelBase.selectedHotspot(rotators[i], dialHotspots);
					if (rendered != targetHotspot)
					{
						animating = true;
					}
					LevelBase.moveTowardsHotspot(rotators[i], dialHotspots[targetHotspot], LevelTime.deltaTime * 1);
				}
			}

			Vector3 adjacent = grid[0, 0].gameObject.transform.position - grid[0, 1].gameObject.transform.position;

			for (int i = 0; i < buttons.Length; i++)
			{
				adjacents[i].Clear();
				counts[i] = 0;
			}

			for (int i = 0; i < buttons.Length; i++)
			{
				for (int j = 0; j < buttons.Length; j++)
				{
					if (i != j)
					{
						// Two cubes touch when their squared distance is within 1 of the squared
						// grid spacing.
						if (LevelBase.closeEnough((buttons[i].gameObject.transform.position - buttons[j].gameObject.transform.position).sqrMagnitude, adjacent.sqrMagnitude, 1))
						{
							adjacents[i].Add(j);
						}
					}
				}
			}

			for (int i = 0; i < buttons.Length; i++)
			{
				List<int> counted = new List<int>();
				// Seeding counted with the cube itself keeps it out of its own count.
				counted.Add(i);
				counts[i] = increment(adjacents[i], counted, 0);
			}

			if (!animating)
			{
				// The solution is only checked when no selection is pending.
				if (iSource == -1 && jSource == -1 && iTarget == -1 && jTarget == -1)
				{
					bool[] buttonsConditions = new bool[buttons.Length];
					bool[] solutionsConditions = new bool[solutions.Length];

					for (int i = 0; i < buttons.Length; i++)
					{
						for (int j = 0; j < solutions.Length; j++)
						{
							// counts[i] + 1 is the size of cube i's group; a match marks both the
							// cube and the required size as satisfied.
							if (solutions[j] == counts[i] + 1)
							{
								solutionsConditions[j] = true;
								buttonsConditions[i] = true;
							}
						}
					}

					// Solved needs every cube's group size to appear in solutions and every
					// required size to be met by some cube. With cubes 0 and 1 touching and cube 2
					// alone, counts are 1, 1, 0 and sizes 2, 2, 1; solutions {2, 1} solves, but
					// solutions {2} fails on cube 2.
					solved = true;

					for (int i = 0; i < buttonsConditions.Length; i++)
					{
						if (!buttonsConditions[i])
						{
							solved = false;
						}
					}

					for (int i = 0; i < solutionsConditions.Length; i++)
					{
						if (!solutionsConditions[i])
						{
							solved = false;
						}
					}
				}
			}
		}
	}

	public void registerSolution(int[] solutions)
	{
		this.solutions = solutions;
	}

	/// <summary>
	/// Depth-first walk of the touching graph that returns count plus the number of newly visited
	/// cubes; counted holds visited indices and is shared across the recursion. For 0-1 touching,
	/// counts[0] adds cube 1, recurses into cube 1's list, finds 0 already counted and returns 1.
	/// </summary>
	private int increment(List<int> adjacents, List<int> counted, int count)
	{
		for (int i = 0; i < adjacents.Count; i++)
		{
			int c1 = adjacents[i];
			bool alreadyCounted = false;
			for (int j = 0; j < counted.Count; j++)
			{
				int c2 = counted[j];
				if (c2 == c1)
				{
					alreadyCounted = true;
				}
			}
			if (!alreadyCounted)
			{
				counted.Add(c1);
				count++;
				// Recurses into the field this.adjacents, not the parameter of the same name, to
				// follow the neighbour's own list.
				count = increment(this.adjacents[c1], counted, count);
			}
		}
		return count;
	}
}
