/*
 * Interprets an L-system string as 3D turtle commands, producing line segments, decoration poses
 * and a graph of parented nodes. Build resets every output and adds a root node at the origin. It
 * then runs each character through the command table filled by the constructor, ignoring
 * characters without an entry, and bakes the graph last. Position, rotation and current node live
 * in one value-type state that '[' copies onto a stack and ']' restores, so a branch resumes from
 * its fork. Draws link each new node to the current one, while moves cut that link.
 */
using System;
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    public class LSystemParser
    {
        public IEnumerable<LSystemConnection> Connections => _connections;
        public IEnumerable<LSystemDecoration> Decorations => _decorations;
        public ProceduralBranchGraph BranchGraph => _branchGraph;

        private Dictionary<char, Action> _commands = new Dictionary<char, Action>();
        private Stack<ParserState> _stack = new Stack<ParserState>();
        private List<LSystemConnection> _connections = new List<LSystemConnection>();
        private List<LSystemDecoration> _decorations = new List<LSystemDecoration>();
        private ProceduralBranchGraph _branchGraph = new ProceduralBranchGraph();
        /// <summary>
        /// A struct, so Push stores a copy that later moves and turns leave untouched.
        /// </summary>
        private ParserState _currentState;

        /// <summary>
        /// Counts segments drawn across the whole formula and becomes each new node's generation
        /// step; brackets do not reset it.
        /// </summary>
        private int _drawStep;

        private LSystemVisualisationConfiguration _conf;

        private struct ParserState
        {
            public Quaternion Rotation;
            public Vector3 Position;
            /// <summary>
            /// Index of the node the turtle stands on, or -1 after a move.
            /// </summary>
            public int CurrentNodeIndex;

            public void Clear()
            {
                Position = Vector3.zero;
                Rotation = Quaternion.AngleAxis(0f, Vector3.up);
                CurrentNodeIndex = -1;
            }
        }

        public LSystemParser()
        {
            _commands.Add('[', () => Push());
            _commands.Add(']', () => Pop());
            _commands.Add('F', () => DrawForward());
            _commands.Add('f', () => MoveForward());
            _commands.Add('B', () => DrawBackwards());
            _commands.Add('b', () => MoveBackwards());
            _commands.Add('+', () => RotateYPositive());
            _commands.Add('-', () => RotateYNegative());
            _commands.Add('{', () => RotateXPositive());
            _commands.Add('}', () => RotateXNegative());
            _commands.Add('<', () => RotateZPositive());
            _commands.Add('>', () => RotateZNegative());
            _commands.Add('|', () => RotateFull());
            _commands.Add('*', () => AddDecoration());
        }

        private void AddDecoration()
        {
            _decorations.Add(new LSystemDecoration
            {
                Position = _currentState.Position,
                Rotation = _currentState.Rotation,
                StackDepth = _stack.Count
            });
        }

        public void Build(string formula, LSystemVisualisationConfiguration configuration)
        {
            _conf = configuration;
            _connections.Clear();
            _decorations.Clear();
            _currentState.Clear();
            _stack.Clear();
            _branchGraph = new ProceduralBranchGraph();
            _drawStep = 0;

            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, -1, 0);

            foreach (char command in formula)
            {
                // Example with Angle 90 and Length 1: "F[+F]F" adds node 1 at (0,0,1) under the
                // root and node 2 at (1,0,1) under node 1. After ']' it adds node 3 at (0,0,2),
                // also under node 1, with generation steps 1, 2 and 3.
                if (_commands.ContainsKey(command))
                {
                    _commands[command]();
                }
            }

            // The thresholds are 5% and 25% of Length, e.g. 0.05 and 0.25 for Length 1.
            ProceduralStructureBaker.BakeBranchGraph(_branchGraph, _conf.Length * 0.05f, _conf.Length * 0.25f);
        }

        private void Push()
        {
            _stack.Push(_currentState);
        }

        private void Pop()
        {
            // Stack.Pop throws when the stack is empty, so each ']' needs an earlier open '['.
            _currentState = _stack.Pop();
        }

        private void DrawForward()
        {
            // Read before Step moves the turtle, so the parent is the node at the segment's start.
            var parentIndex = EnsureCurrentNode();
            var connection = new LSystemConnection();
            connection.Start = _currentState.Position;

            Step(Vector3.forward, false);

            connection.End = _currentState.Position;
            connection.StackDepth = _stack.Count;
            _connections.Add(connection);
            _drawStep++;

            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, parentIndex, _drawStep);
        }

        private void MoveForward()
        {
            // Detaching means a later F starts a new unparented node here instead of a segment
            // bridging the gap.
            Step(Vector3.forward, true);
        }

        private void DrawBackwards()
        {
            var parentIndex = EnsureCurrentNode();
            var connection = new LSystemConnection();
            connection.Start = _currentState.Position;

            Step(Vector3.back, false);

            connection.End = _currentState.Position;
            connection.StackDepth = _stack.Count;
            _connections.Add(connection);
            _drawStep++;

            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, parentIndex, _drawStep);
        }

        private void MoveBackwards()
        {
            Step(Vector3.back, true);
        }

        /// <summary>
        /// Turns the turtle around: a fixed 180-degree turn about the axis '+' and '-' turn about.
        /// </summary>
        private void RotateFull()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(180f, Vector3.up);
        }

        /// <summary>
        /// Rotations right-multiply, so they turn about the turtle's own axes; each pair uses
        /// opposite signs and cancels, e.g. "+-".
        /// </summary>
        private void RotateZPositive()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(_conf.Angle, Vector3.forward);
        }

        private void RotateZNegative()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(-_conf.Angle, Vector3.forward);
        }

        private void RotateYPositive()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(_conf.Angle, Vector3.up);
        }

        private void RotateYNegative()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(-_conf.Angle, Vector3.up);
        }

        private void RotateXPositive()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(_conf.Angle, Vector3.right);
        }

        private void RotateXNegative()
        {
            _currentState.Rotation *= Quaternion.AngleAxis(-_conf.Angle, Vector3.right);
        }

        private void Step(Vector3 axis, bool detachCurrentNode)
        {
            // Rotating the unit axis keeps its length, so every step moves exactly Length units.
            var axisInLocalSpace = _currentState.Rotation * axis;
            _currentState.Position += axisInLocalSpace * _conf.Length;
            if (detachCurrentNode)
            {
                _currentState.CurrentNodeIndex = -1;
            }
        }

        private int EnsureCurrentNode()
        {
            // After a move this adds a node with no parent at the current draw count, so the
            // segments that follow form a separate tree.
            if (_currentState.CurrentNodeIndex >= 0)
            {
                return _currentState.CurrentNodeIndex;
            }

            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, -1, _drawStep);
            return _currentState.CurrentNodeIndex;
        }

        private int AddNode(Vector3 position, int parentIndex, int generationStep)
        {
            _branchGraph.Nodes.Add(new ProceduralBranchNode
            {
                Position = position,
                ParentIndex = parentIndex,
                GenerationStep = generationStep,
                Color = Color.white
            });
            return _branchGraph.Nodes.Count - 1;
        }
    }
}
