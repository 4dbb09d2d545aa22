/*
 * Builds a physics model of a structure from two inputs: an XML file that lists nodes with
 * coordinates and members with start and end node numbers, and an IFC text asset that links member
 * IDs to codes found in scene object names. SetIfcRootObject must run first, because ParseIFCFile
 * fills the two lookup maps that CreateMembersFromData reads. CreateNodesAndMembers then makes a
 * sphere body for each node and finds colinear member pairs at each node. It classifies each
 * member-bearing node as blue, yellow or gray and stores the result in nodeModeDict. Members are
 * hinged to blue or gray nodes through CreateMembersFromData, and colinear members are hinged
 * directly to each other at yellow nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;
using Quaternion = UnityEngine.Quaternion;
using SphereCollider = UnityEngine.SphereCollider;
using Vector3 = UnityEngine.Vector3;

namespace BentOnDestruction.Scripts.Generator
{
    public partial class NodeParser
    {
        // === Material & Mesh Names ===
        private const string NodeMaterialName = "EditorXMLNode";
        private const string NodeMeshName = "LowPolySphere";

        // === Physics Constants ===
        private const float NodeMass = 0.1f; // Mass of each node
        private const float NodeVisualSize = 0.10f; // Visual size of a node

        private const float MemberMass = 0.1f; // Mass for each member
        /// <summary>
        /// Compared against the Unity y value, which CreateNodes takes from the XML z coordinate. A
        /// node at y 0.1 or lower becomes a kinematic body, so forces in the simulation do not move
        /// it.
        /// </summary>
        private const float StaticHeightThreshold = 0.1f; // Height at or below which a node is considered “bottom”

        // === IFC-Related Fields ===
        private TextAsset _ifcRootObject;

        // === Node Mode Enum ===
        public enum NodeMode
        {
            /// <summary>
            /// BlueNode is the enum's default value, 0, so TryGetValue on nodeModeDict yields
            /// BlueNode for a node that has no entry.
            /// </summary>
            BlueNode,
            YellowNode,
            GrayOrOther
        }

        public void SetIfcRootObject(TextAsset rootObject)
        {
            // A null asset is rejected before anything changes, so the maps from an earlier parse
            // stay in place.
            if (rootObject == null)
            {
                Debug.LogError("IFC root object is null.");
                return;
            }

            _ifcRootObject = rootObject;
            Debug.Log($"IFC Root Object set: {_ifcRootObject.name}");
            // Parsing runs at once, so the member-to-object lookup reflects the scene as it is at
            // this call, not when the members are built later.
            ParseIFCFile();
        }

        /// <summary>
        /// Entry point: parse XML, create nodes, then create members and joints.
        /// </summary>
        public void CreateNodesAndMembers(string xmlFilePath)
        {
            // Node numbers in the member data are used as 1-based indexes into this list, so node
            // "1" must be the first <node/item> and numbering must follow file order. int.Parse
            // throws on a node number that is not numeric.
            List<Vector3> nodePositions = ParseNodePositions(xmlFilePath);
            // The same XML file is loaded again here. Members with a missing number or endpoint
            // have already been dropped.
            List<MemberData> memberData = ParseMemberData(xmlFilePath);
            CreateNodes(nodePositions, memberData);
   
            // Each placed member-to-member hinge is stored under both orders of its key, for
            // example "3-5-node4" and "5-3-node4", so it is placed once whichever member is
            // visited first.
            var memberMemberHinges = new HashSet<string>(); // Track member-member hinge connections

            // Step A: Identify all node → members mapping
            var nodeToMembers = new Dictionary<string, List<MemberData>>();
            // Each member is listed under both of its end nodes. A member whose start and end are
            // the same node is listed there twice.
            foreach (var md in memberData)
            {
                if (!nodeToMembers.ContainsKey(md.NodeStart))
                    nodeToMembers[md.NodeStart] = new List<MemberData>();
                nodeToMembers[md.NodeStart].Add(md);

                if (!nodeToMembers.ContainsKey(md.NodeEnd))
                    nodeToMembers[md.NodeEnd] = new List<MemberData>();
                nodeToMembers[md.NodeEnd].Add(md);
            }

            // 2) For each node, find pairs of colinear members
            //    5) Map: nodeIndex -> HashSet of "MemberANo-MemberBNo"
            //    7) A set to track “member numbers involved” in colinearSets for that node
            var colinearMembersPerNode = new Dictionary<string, HashSet<string>>();
            var membersInColinearSets = new Dictionary<string, HashSet<string>>();

            foreach (var nodeEntry in nodeToMembers)
            {
                string currentNodeIndex = nodeEntry.Key;
                var membersAtNode = nodeEntry.Value;

                var colinearPairs = new HashSet<string>();
                var memberNoSet = new HashSet<string>();

                // Every unordered pair of members meeting at the node is tested once, so n members
                // cost n(n-1)/2 tests; for example, 4 members give 6.
                for (int i = 0; i < membersAtNode.Count; i++)
                {
                    var memberA = membersAtNode[i];
                    for (int j = i + 1; j < membersAtNode.Count; j++)
                    {
                        var memberB = membersAtNode[j];
                        // Only member B's endpoints are checked against segment A, as
                        // AreMembersColinear shows, so the pair order from the list is the order
                        // used.
                        bool isColinear = AreMembersColinear(
                            nodePositions[int.Parse(memberA.NodeStart) - 1],
                            nodePositions[int.Parse(memberA.NodeEnd) - 1],
                            nodePositions[int.Parse(memberB.NodeStart) - 1],
                            nodePositions[int.Parse(memberB.NodeEnd) - 1]
                        );
                        if (isColinear)
                        {
                            string pairID = GetPairID(memberA, memberB);
                            colinearPairs.Add(pairID);
                            memberNoSet.Add(memberA.MemberNo);
                            memberNoSet.Add(memberB.MemberNo);
                        }
                    }
                }

                // Every node reached by at least one member gets an entry, even with no pairs, so
                // the mode loop below assigns a mode to each such node.
                colinearMembersPerNode[currentNodeIndex] = colinearPairs;
                membersInColinearSets[currentNodeIndex] = memberNoSet;
            }

            // 3) Lookup from MemberNo -> MemberData
            var memberByNo = memberData.ToDictionary(md => md.MemberNo, md => md);

            // Helper: get consistent pair ID
            string GetPairID(MemberData a, MemberData b)
            {
                // Ordinal comparison gives the same ID for either argument order. It compares
                // characters, not numbers, so members "2" and "10" give "10-2".
                return string.CompareOrdinal(a.MemberNo, b.MemberNo) < 0
                    ? $"{a.MemberNo}-{b.MemberNo}"
                    : $"{b.MemberNo}-{a.MemberNo}";
            }

            // Helper: colors the .Node_X GameObject
            void ColorNode(string nodeIndex, Color color)
            {
                // GameObject.Find returns only active objects, and the name must match the Node_
                // plus 1-based index that CreateNodes assigned.
                GameObject nodeObj = GameObject.Find($"Node_{nodeIndex}");
                if (nodeObj != null)
                {
                    Renderer rend = nodeObj.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        // Renderer.material gives this renderer its own material instance, so only
                        // this node changes colour.
                        rend.material.color = color;
                        Debug.Log($"Colored Node_{nodeIndex} with color {color}");
                    }
                    else
                    {
                        Debug.LogWarning($"Renderer not found on Node_{nodeIndex}");
                    }
                }
                else
                {
                    Debug.LogWarning($"Node_{nodeIndex} not found for coloring.");
                }
            }

            // ---------------------------------------------------------------------
            // B) Determine node modes AND color nodes
            // ---------------------------------------------------------------------

            // First, create inverse map: memberNo -> set of memberNos colinear
            var memberToColinear = new Dictionary<string, HashSet<string>>();

            // The map is built across all nodes. A member colinear with anything at either end
            // counts as colinear wherever it is checked later.
            foreach (var kvp in colinearMembersPerNode)
            {
                // kvp.Key = nodeIndex, kvp.Value = "MemberANo-MemberBNo" pairs
                foreach (var pair in kvp.Value)
                {
                    // Example pair: "1-2"
                    var parts = pair.Split('-');
                    // A member number that itself contains '-' splits into more than two parts, so
                    // that pair is left out of the map.
                    if (parts.Length == 2)
                    {
                        string memA = parts[0];
                        string memB = parts[1];

                        // Add memB to memA's colinear set
                        if (!memberToColinear.ContainsKey(memA))
                            memberToColinear[memA] = new HashSet<string>();

                        // Add memA to memB's colinear set
                        if (!memberToColinear.ContainsKey(memB))
                            memberToColinear[memB] = new HashSet<string>();

                        memberToColinear[memA].Add(memB);
                        memberToColinear[memB].Add(memA);
                    }
                }
            }

            // Now, determine node modes and color nodes
            foreach (var kvp in colinearMembersPerNode)
            {
                string nodeIndex = kvp.Key; // e.g. "1", "2", etc.
                var membersAtThisNode = nodeToMembers[nodeIndex];

                // Gather unique members that are colinear at this node
                var colinearMembersAtNode = new HashSet<string>();

                foreach (var md in membersAtThisNode)
                {
                    string mNo = md.MemberNo;
                    // A member counts here if it has a colinear partner anywhere in the model, not
                    // only at this node.
                    if (memberToColinear.ContainsKey(mNo) && memberToColinear[mNo].Count > 0)
                    {
                        colinearMembersAtNode.Add(mNo);
                    }
                }

                int countColinear = colinearMembersAtNode.Count;

                // Example: at a node with members 1, 2 and 3, where 1 and 2 are colinear through
                // this node and 3 is colinear with member 4 elsewhere, the count is 3 and the node
                // becomes blue.
                if (countColinear >= 3)
                {
                    // More than two colinear members => blue node
                    ColorNode(nodeIndex, Color.blue);
                    nodeModeDict[nodeIndex] = NodeMode.BlueNode;
                }
                else if (countColinear == 2)
                {
                    // Exactly two colinear members
                    var colinearArray = colinearMembersAtNode.ToList();
                    // The order taken from the HashSet does not matter, because the inverse map
                    // was filled both ways, so the check below gives the same answer either way
                    // round.
                    string mem1 = colinearArray[0];
                    string mem2 = colinearArray[1];

                    // Check if mem1 and mem2 are colinear with each other (they should be, based on pairwise check)
                    if (memberToColinear[mem1].Contains(mem2))
                    {
                        // They are colinear => yellow node
                        ColorNode(nodeIndex, Color.yellow);
                        nodeModeDict[nodeIndex] = NodeMode.YellowNode;
                    }
                    else
                    {
                        // Not colinear (shouldn't happen based on earlier check, but just in case)
                        ColorNode(nodeIndex, Color.blue);
                        nodeModeDict[nodeIndex] = NodeMode.BlueNode;
                    }
                }
                else
                {
                    // 0 or 1 colinear => GrayOrOther
                    nodeModeDict[nodeIndex] = NodeMode.GrayOrOther;
                }
            }

            // This runs after every mode is set, because ShouldAttachToNode reads the modes.
            // Yellow nodes get no member-to-node joint there and are handled member to member
            // below.
            CreateMembersFromData(memberData, nodeModeDict);

            // Step E: Create member-to-member hinge joints
            foreach (var member in memberData)
            {
                string thisMemberID = member.MemberNo;

                // Check colinearity
                bool isColinearMember = memberToColinear.ContainsKey(thisMemberID)
                                        && memberToColinear[thisMemberID].Count > 0;

                // The two endpoints of this member
                string[] endNodes = { member.NodeStart, member.NodeEnd };

                // Lookup this member's GameObject
                GameObject memberObj = FindGameObjectBySixDigitCode(GetSixDigitCodeOrNull(thisMemberID));
                // Step E searches the scene again rather than using the cache filled by
                // ParseIFCFile. A member with no code gets a null code and is skipped here.
                if (memberObj == null)
                {
                    Debug.LogWarning($"[Skip] No GameObject for Member {thisMemberID}");
                    continue;
                }

                if (isColinearMember)
                {
                    // -----------------------------------------------------
                    // (A) If this member is colinear
                    // -----------------------------------------------------
                    foreach (var neighborID in memberToColinear[thisMemberID])
                    {
                        // neighborID comes from this same member list, so memberByNo holds it.
                        var neighborMember = memberByNo[neighborID];
                        GameObject neighborObj = FindGameObjectBySixDigitCode(GetSixDigitCodeOrNull(neighborID));
                        if (neighborObj == null) continue;

                        // We can check shared nodes, or if col sets say “1-2” but not share a node, skip
                        var sharedNodes = GetSharedNodes(member, neighborMember);

                        foreach (var sharedNodeIndex in sharedNodes)
                        {
                            // If “sharedNodeIndex” is a yellow node, we do the standard approach
                            nodeModeDict.TryGetValue(sharedNodeIndex, out NodeMode sharedMode);

                            // A node missing from nodeModeDict leaves sharedMode at BlueNode, its
                            // default, so no hinge is made there. Only yellow shared nodes get a
                            // member-to-member hinge in this branch.
                            if (sharedMode == NodeMode.YellowNode)
                            {
                                // Avoid duplicates
                                string jointID1 = $"{thisMemberID}-{neighborID}-node{sharedNodeIndex}";
                                string jointID2 = $"{neighborID}-{thisMemberID}-node{sharedNodeIndex}";
                                if (memberMemberHinges.Contains(jointID1) || memberMemberHinges.Contains(jointID2))
                                    continue;

                                // Attempt to connect them
                                var sharedPos = nodePositions[int.Parse(sharedNodeIndex) - 1];
                                CreateMemberToMemberHinge(memberObj, neighborObj, sharedPos);

                                Debug.Log(
                                    $"[Colinear->Colinear] M->M: {thisMemberID} ↔ {neighborID} @ node {sharedNodeIndex}"
                                );

                                // Both key orders are stored so the same pair at this node is
                                // skipped when the neighbour's own pass comes back to this member.
                                memberMemberHinges.Add(jointID1);
                                memberMemberHinges.Add(jointID2);
                            }
                        }
                    }
                }
                else
                {
                    // -----------------------------------------------------
                    // (B) If this member is NOT colinear
                    // -----------------------------------------------------
                    foreach (var nodeID in endNodes)
                    {
                        // Find other members colinear with this one that also share this node ID
                        var colinearNeighbors = memberData
                            .Where(cm => cm.MemberNo != thisMemberID
                                         && memberToColinear.ContainsKey(cm.MemberNo)
                                         && memberToColinear[cm.MemberNo].Count > 0
                                         && cm.NodeStart == nodeID)
                            .ToList();

                        // Only colinear members whose NodeStart is this node are collected; a
                        // colinear member that merely ends here is not matched.
                        if (colinearNeighbors.Count == 0)
                        {
                            continue;
                        }

                        foreach (var neighbor in colinearNeighbors)
                        {
                            GameObject neighborObj = FindGameObjectBySixDigitCode(GetSixDigitCodeOrNull(neighbor.MemberNo));
                            if (neighborObj == null)
                                continue;

                            string jointID1 = $"{thisMemberID}-{neighbor.MemberNo}-node{nodeID}";
                            string jointID2 = $"{neighbor.MemberNo}-{thisMemberID}-node{nodeID}";
                            if (memberMemberHinges.Contains(jointID1) || memberMemberHinges.Contains(jointID2))
                                continue;

                            // Convert the node to local coordinates (relative to memberObjA)
                            Vector3 sharedWorldPos = nodePositions[int.Parse(nodeID) - 1];
                            // The neighbour's anchor is computed from the same world point in its
                            // own space, so both anchors start at the same place.
                            Vector3 localPosInA = memberObj.transform.InverseTransformPoint(sharedWorldPos);

                            // A node without a mode is skipped; among nodes with a mode, only
                            // yellow ones get a hinge here.
                            if (nodeModeDict.TryGetValue(nodeID, out NodeMode nodeMode))
                            {
                                if (nodeMode != NodeMode.YellowNode)
                                    continue;

                                AddCustomLimitedHingeJoint(
                                    memberObj,
                                    neighborObj,
                                    localPosInA,
                                    neighborObj.transform.InverseTransformPoint(sharedWorldPos),
                                    false //isStartNodeOfMember
                                );

                                Debug.Log($"[Non-Colinear->ColinearStart] M->M: {thisMemberID} -> {neighbor.MemberNo} @ node {nodeID}");

                                memberMemberHinges.Add(jointID1);
                                memberMemberHinges.Add(jointID2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parse the IFC file to map Member IDs to Six-Digit Codes and find the corresponding GameObjects.
        /// </summary>
        private void ParseIFCFile()
        {
            Debug.Log("Parsing IFC content directly from TextAsset...");
            // Both maps are cleared first, so a parse that stops early on a missing or empty asset
            // leaves them empty rather than holding old entries.
            _memberIdToSixDigits.Clear();
            _sixDigitToGameObject.Clear();

            if (_ifcRootObject == null)
            {
                Debug.LogError("IFC TextAsset is null or not set.");
                return;
            }

            string content = _ifcRootObject.text;
            if (string.IsNullOrEmpty(content))
            {
                Debug.LogError("IFC TextAsset content is empty.");
                return;
            }

            // Holds the code from the most recent beam or column line until a MemberID property
            // line uses it. Other lines in between leave it unchanged.
            string currentSixDigitCode = null;

            // Split the content into lines
            string[] lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Splitting on both '\n' and '\r' and removing empty entries handles LF and CRLF files
            // alike. A statement broken across several lines is seen as separate lines.
            foreach (var rawLine in lines)
            {
                string line = rawLine.Trim();

                // 1) Look for beams/columns with ObjectType like IFCBEAM(... '000033')
                if (line.StartsWith("#") && !line.Contains("TYPE"))
                {
                    // The TYPE check above excludes type lines such as IFCBEAMTYPE, which would
                    // otherwise match here. A failed extraction sets the code to null, so a
                    // MemberID that follows is warned about rather than mapped to an earlier
                    // element.
                    if (line.Contains("IFCBEAM") || line.Contains("IFCCOLUMN"))
                    {
                        currentSixDigitCode = ExtractNumericSixDigitCodeFromIFCLine(line);
                        if (!string.IsNullOrEmpty(currentSixDigitCode))
                        {
                            Debug.Log($"Found Six-Digit Code: {currentSixDigitCode}");
                        }
                        continue;
                    }
                }

                // 2) Look for a line with MemberID
                if (line.Contains("IFCPROPERTYSINGLEVALUE('MemberID'"))
                {
                    if (string.IsNullOrEmpty(currentSixDigitCode))
                    {
                        Debug.LogWarning($"Found Member ID but no preceding Six-Digit Code: {line}");
                        continue;
                    }

                    string memberId = ExtractMemberIdFromIFCLine(line);
                    if (!string.IsNullOrEmpty(memberId))
                    {
                        // A repeated member ID overwrites its earlier code, so the last matching
                        // element in the file wins.
                        _memberIdToSixDigits[memberId] = currentSixDigitCode;
                        Debug.Log($"Mapped Member ID: {memberId} -> Six-Digit Code: {currentSixDigitCode}");
                    }
                    else
                    {
                        Debug.LogWarning($"Failed to extract Member ID from line: {line}");
                    }

                    // Reset so it isn't reused incorrectly
                    currentSixDigitCode = null;
                }
            }

            // 3) Map each found code to a GameObject
            foreach (var memberEntry in _memberIdToSixDigits)
            {
                string sixDigitCode  = memberEntry.Value;
                // Each code is resolved once by a scene-wide name search and cached for
                // CreateMembersFromData. A code reached from two member IDs is simply written
                // twice.
                GameObject foundObj  = FindGameObjectBySixDigitCode(sixDigitCode);

                if (foundObj != null)
                {
                    _sixDigitToGameObject[sixDigitCode] = foundObj;
                }
                else
                {
                    Debug.LogWarning($"GameObject not found in scene for Six-Digit Code: {sixDigitCode}");
                }
            }

            Debug.Log("Finished parsing IFC.");

            // Print the _memberIdToSixDigits map
            Debug.Log("Member ID to Six-Digit Code Mapping:");
            foreach (var map in _memberIdToSixDigits)
            {
                Debug.Log($"Member ID {map.Key} -> Six-Digit Code {map.Value}");
            }
        }

        // === Node and Member Creation ===

        /// <summary>
        /// Parse the node positions from an XML file.
        /// </summary>
        private static List<Vector3> ParseNodePositions(string xmlFilePath)
        {
            var nodePositions = new List<Vector3>();

            var xmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFilePath);

            XmlNodeList nodeItems = xmlDoc.SelectNodes("//node/item");
            if (nodeItems == null) return nodePositions;

            foreach (XmlNode node in nodeItems)
            {
                // An item without coordinates is not added, so every later node moves down one
                // index relative to its 1-based number in the member data.
                if (node?["coordinates"] == null) continue;
                var position = Vector3.zero;

                // Axes are remapped from the file's frame to Unity's y-up frame: file (x, y, z)
                // becomes Unity (-x, z, -y), so (1, 2, 3) becomes (-1, 3, -2). A missing or
                // unparsable coordinate stays 0.
                if (node["coordinates"]["x"] != null && float.TryParse(node["coordinates"]["x"].InnerText, out float x))
                    position.x = -x;

                if (node["coordinates"]["y"] != null && float.TryParse(node["coordinates"]["y"].InnerText, out float y))
                    position.z = -y;

                if (node["coordinates"]["z"] != null && float.TryParse(node["coordinates"]["z"].InnerText, out float z))
                    position.y = z;

                nodePositions.Add(position);
            }

            return nodePositions;
        }

        /// <summary>
        /// Determine the nodes shared between two members. Returns an empty set if none.
        /// </summary>
        private static IEnumerable<string> GetSharedNodes(MemberData a, MemberData b)
        {
            // A HashSet, so a member whose two ends are the same node reports that node once. Two
            // members sharing both ends return both node numbers. Matching uses exact string
            // equality.
            var sharedNodes = new HashSet<string>();

            // Check all combinations of start and end nodes for A and B
            if (a.NodeStart == b.NodeStart || a.NodeStart == b.NodeEnd)
                sharedNodes.Add(a.NodeStart);

            if (a.NodeEnd == b.NodeStart || a.NodeEnd == b.NodeEnd)
                sharedNodes.Add(a.NodeEnd);

            return sharedNodes;
        }

        /// <summary>
        /// Create node GameObjects from the node positions.
        /// </summary>
        private static void CreateNodes(List<Vector3> positions, List<MemberData> memberData)
        {
            // If old XmlNodes hierarchy exists, destroy it first
            GameObject existingRoot = GameObject.Find("XmlNodes");
            // DestroyImmediate removes the old tree at once, so a Node_X search straight after
            // this cannot find a node from a previous run.
            if (existingRoot != null) UnityEngine.Object.DestroyImmediate(existingRoot);

            // Create a fresh XmlNodes hierarchy
            Transform root = new GameObject("XmlNodes").transform;

            // For each position, create a Node_X GameObject
            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 pos = positions[i];
                GameObject node = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // ColorNode, CreateMembersFromData and ShouldAttachToNode all find this node by
                // this 1-based name through GameObject.Find.
                node.name = $"Node_{(i + 1)}";
                node.transform.position = pos;
                node.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

                // Remove default collider
                var defaultSphere = node.GetComponent<SphereCollider>();
                // The primitive's built-in collider is removed, so only the Unity Physics shape
                // added below describes the node.
                if (defaultSphere != null)
                    UnityEngine.Object.DestroyImmediate(defaultSphere);

                // Add PhysicsShape
                var shapeAuthoring = node.AddComponent<PhysicsShapeAuthoring>();
                // Radius 0.5 matches Unity's primitive sphere mesh in local space.
                // CollisionResponse None gives the node no collision or trigger response.
                shapeAuthoring.SetSphere(
                    new SphereGeometry
                    {
                        Center = float3.zero,
                        Radius = 0.5f
                    },
                    quaternion.identity
                );
                shapeAuthoring.CollisionResponse = CollisionResponsePolicy.None;

                // Decide if node is kinematic or dynamic
                var motionType = BodyMotionType.Dynamic;
                // Nodes at or below the height threshold become kinematic; all others are dynamic
                // with NodeMass.
                if (pos.y <= StaticHeightThreshold)
                    motionType = BodyMotionType.Kinematic;

                var bodyAuthoring = node.AddComponent<PhysicsBodyAuthoring>();
                bodyAuthoring.Mass = NodeMass;
                bodyAuthoring.MotionType = motionType;

                Debug.Log($"Created node: {node.name} at position: {pos}");

                // Parent under "XmlNodes"
                node.transform.parent = root;
            }

          
        }

        // === Colinear & Yellow Logic ===

        /// <summary>
        /// Check if two members are colinear (both start & end must align within a tight tolerance).
        /// </summary>
        private static bool AreMembersColinear(
            Vector3 startA,
            Vector3 endA,
            Vector3 startB,
            Vector3 endB)
        {
            // A zero-length member normalizes to the zero vector, whose cross product with
            // anything is zero, so it passes the direction test.
            Vector3 dirA = (endA - startA).normalized;
            Vector3 dirB = (endB - startB).normalized;

            // Allow a bit of numeric slack for perfect parallel
            bool directionMatch = Vector3.Cross(dirA, dirB).magnitude < 0.01f;

            // Also check collinearity of points
            bool pointCollinearAB = Mathf.Approximately(
                                        Vector3.Distance(startA, startB) + Vector3.Distance(startB, endA),
                                        Vector3.Distance(startA, endA))
                                    || Mathf.Approximately(
                                        Vector3.Distance(startA, endB) + Vector3.Distance(endB, endA),
                                        Vector3.Distance(startA, endA));

            // The cross-product limit of 0.01 allows about 0.57 degrees between directions and
            // ignores sign, so opposite directions also pass. Example: A from (0,0,0) to (2,0,0)
            // and B from (1,0,0) to (3,0,0) give 1 + 1 = 2 for the length of A, so the result is
            // true. A from (1,0,0) to (2,0,0) against B from (0,0,0) to (3,0,0) gives 3 against 1
            // for both endpoints of B, so it is false.
            return directionMatch && pointCollinearAB;
        }

        // === Parsing Members from the XML ===

        private static List<MemberData> ParseMemberData(string xmlFilePath)
        {
            var members = new List<MemberData>();

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFilePath);

            XmlNodeList memberItems = xmlDoc.SelectNodes("//member/item");
            if (memberItems == null) return members;

            foreach (XmlNode member in memberItems)
            {
                // A missing child element gives null through ?., and the check below then drops
                // the item instead of throwing.
                var memberNo = member["no"]?.InnerText;
                var nodeStart = member["node_start"]?.InnerText;
                var nodeEnd = member["node_end"]?.InnerText;

                if (!string.IsNullOrEmpty(memberNo) && !string.IsNullOrEmpty(nodeStart) && !string.IsNullOrEmpty(nodeEnd))
                {
                    // Values are kept as the raw inner text, without trimming.
                    members.Add(new MemberData(memberNo, nodeStart, nodeEnd));
                }
            }

            return members;
        }

        /// <summary>
        /// Create member GameObjects from the parsed data and connect them to their nodes.
        /// </summary>
        private void CreateMembersFromData(
            List<MemberData> members,
            Dictionary<string, NodeMode> nodeModeDict)
        {
            foreach (var member in members)
            {
                // A member is skipped if ParseIFCFile gave it no code, or if its code had no scene
                // object at parse time. Such a member gets no body, shape or node joints here.
                string memberId = member.MemberNo;

                // 1) Make sure we have a 6-digit code for this memberID
                if (!_memberIdToSixDigits.TryGetValue(memberId, out string sixDigitCode))
                {
                    Debug.LogWarning($"No Six-Digit Code found for MemberNo {member.MemberNo}");
                    continue;
                }

                // 2) Find the GameObject in the scene
                if (!_sixDigitToGameObject.TryGetValue(sixDigitCode, out GameObject memberObject))
                {
                    Debug.LogWarning(
                        $"No GameObject found for MemberNo {member.MemberNo} (6-digit code {sixDigitCode})");
                    continue;
                }

                // 3) Add PhysicsBody for the member if none exists
                if (memberObject.GetComponent<PhysicsBodyAuthoring>() == null)
                {
                    // Existing body and shape components are left as they are, so running this
                    // again does not add second copies of them. A new body is dynamic with
                    // MemberMass.
                    var bodyAuth = memberObject.AddComponent<PhysicsBodyAuthoring>();
                    bodyAuth.MotionType = BodyMotionType.Dynamic;
                    bodyAuth.Mass = MemberMass;
                    Debug.Log($"Dynamic PhysicsBody with mass {MemberMass} added to {memberObject.name}");
                }

                // 4) Add a shape if not yet present
                if (memberObject.GetComponent<PhysicsShapeAuthoring>() == null)
                {
                    // Box shape
                    var shapeAuth = memberObject.AddComponent<PhysicsShapeAuthoring>();

                    // Box shape from the meshFilter bounds
                    MeshFilter mf = memberObject.GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null)
                    {
                        // The box takes the mesh's local bounds, so it fits the mesh in the
                        // object's own space. Without a mesh, a unit box centred on the pivot is
                        // used instead.
                        Bounds b = mf.sharedMesh.bounds;
                        shapeAuth.SetBox(
                            new BoxGeometry
                            {
                                Center = b.center,
                                Size = b.size,
                                Orientation = quaternion.identity
                            }
                        );
                    }
                    else
                    {
                        // Default 1x1x1 box if mesh not found
                        shapeAuth.SetBox(
                            new BoxGeometry
                            {
                                Center = float3.zero,
                                Size = new float3(1f, 1f, 1f),
                                Orientation = quaternion.identity
                            }
                        );
                        Debug.Log($"PhysicsShape (default box) added to {memberObject.name}");
                    }
                }
                else
                {
                    Debug.Log($"PhysicsShape already exists on {memberObject.name}");
                }

                // 5) Identify “Node_X” GameObjects
                GameObject nodeA = GameObject.Find($"Node_{member.NodeStart.Trim()}");
                // Names are built from the trimmed node number to match the Node_X names from
                // CreateNodes.
                GameObject nodeB = GameObject.Find($"Node_{member.NodeEnd.Trim()}");

                // Connect to nodeA
                if (nodeA != null)
                {
                    // If nodeA has a mode, check if we should attach
                    string nodeAIndex = member.NodeStart.Trim();
                    // The mode comes from the classification in CreateNodesAndMembers. Without a
                    // mode, this end is left without a member-to-node joint.
                    if (nodeModeDict.TryGetValue(nodeAIndex, out NodeMode modeA))
                    {
                        Debug.Log($"[Node Lookup] Node_{nodeAIndex}: Mode {modeA}");

                        if (ShouldAttachToNode(nodeAIndex, modeA))
                        {
                            // true marks nodeA as the member's start end; the end node below
                            // passes false.
                            AddMemberNodeHingeJoint(memberObject, nodeA, true);
                            Debug.Log($"[Member->Node] Attached {memberObject.name} to Node_{nodeAIndex} (Mode: {modeA})");
                        }
                        else
                        {
                            Debug.Log($"[Skip Member->Node] Node_{nodeAIndex} is yellow or not shared among multiple members; relying on member-to-member in Step E.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning(
                            $"[Member->Node] Node_{nodeAIndex} mode undefined. Skipping member-node joint.");
                    }
                }
                else
                {
                    Debug.LogWarning($"[Member->Node] Node_{member.NodeStart.Trim()} GameObject not found.");
                }

                // Connect to nodeB
                if (nodeB != null)
                {
                    string nodeBIndex = member.NodeEnd.Trim();
                    if (nodeModeDict.TryGetValue(nodeBIndex, out NodeMode modeB))
                    {
                        Debug.Log($"[Node Lookup] Node_{nodeBIndex}: Mode {modeB}");

                        if (ShouldAttachToNode(nodeBIndex, modeB))
                        {
                            AddMemberNodeHingeJoint(memberObject, nodeB, false);
                            Debug.Log($"[Member->Node] Attached {memberObject.name} to Node_{nodeBIndex} (Mode: {modeB})");
                        }
                        else
                        {
                            Debug.Log(
                                $"[Skip Member->Node] Node_{nodeBIndex} is yellow or not shared among multiple members; relying on member-to-member in Step E.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning(
                            $"[Member->Node] Node_{nodeBIndex} mode undefined. Skipping member-node joint.");
                    }
                }
                else
                {
                    Debug.LogWarning($"[Member->Node] Node_{member.NodeEnd.Trim()} GameObject not found.");
                }

                // Helper: decide whether this member gets a joint to the given node
                bool ShouldAttachToNode(string nodeIndex, NodeMode nodeMode)
                {
                    // Used only in the gray case below. The caller has already found this same
                    // node by name.
                    GameObject nodeObj = GameObject.Find($"Node_{nodeIndex}");

                    if (nodeMode == NodeMode.YellowNode)
                    {
                        Debug.Log($"[ShouldAttachToNode] Node_{nodeIndex} is YellowNode. Skipping attachment.");
                        return false;
                    }

                    if (nodeMode == NodeMode.BlueNode)
                    {
                        // Example: at a blue node joined by members 1, 2 and 3, member 1 finds the
                        // other two, so sharedCount is 2 and the member is attached.
                        var sharingMembers = members
                            .Where(otherMember => otherMember.MemberNo != member.MemberNo
                                                  && GetSharedNodes(member, otherMember).Contains(nodeIndex))
                            .ToList();
                        int sharedCount = sharingMembers.Count;

                        foreach (var sharingMember in sharingMembers)
                        {
                            Debug.Log($"[ShouldAttachToNode] Node_{nodeIndex} shared with Member {sharingMember.MemberNo}");
                        }

                        Debug.Log($"[ShouldAttachToNode] Node_{nodeIndex} is BlueNode and shared with {sharedCount} other member(s).");
                        return sharedCount > 0;
                    }

                    // A gray node is attached unless its body's MotionType is Static.
                    var nodeBody = nodeObj.GetComponent<PhysicsBodyAuthoring>();
                    if (nodeBody != null && nodeBody.MotionType == BodyMotionType.Static)
                    {
                        Debug.Log($"Node_{nodeIndex} is a PhysicsBody with MotionType.Static. Skipping attachment.");
                        return false;
                    }

                    Debug.Log($"[ShouldAttachToNode] Node_{nodeIndex} is GrayOrOther (not kinematic). Attaching joint.");
                    return true;
                }
            }

            // Final debug logs
            Debug.Log("Final member-to-node mappings:");
            foreach (var m in members)
            {
                Debug.Log($"MemberNo {m.MemberNo}: StartNode {m.NodeStart}, EndNode {m.NodeEnd}");
            }
        }

        // === IFC Parsing Helpers ===

        /// <summary>
        /// Extract the numeric Six-Digit code from a line like:
        /// IFCBEAM('0iIB6DDQPFIRnErqaBOqpt',#11,'147790',...,'000033');
        /// </summary>
        private string ExtractNumericSixDigitCodeFromIFCLine(string line)
        {
            // Only a line ending in ");" is read. The value taken is the last argument: the text
            // between the last comma and the last ')' with spaces and single quotes stripped.
            if (line.Contains(",") && line.EndsWith(");"))
            {
                int lastCommaIndex = line.LastIndexOf(",", StringComparison.Ordinal);
                int closingParenIndex = line.LastIndexOf(")", StringComparison.Ordinal);

                if (lastCommaIndex > 0 && closingParenIndex > lastCommaIndex)
                {
                    string numericCode = line.Substring(lastCommaIndex + 1, closingParenIndex - lastCommaIndex - 1)
                        .Trim()
                        .Trim('\'');

                    // int.TryParse only validates the text. The string itself is returned, so
                    // leading zeros are kept and '000120' stays '000120'. A non-numeric last
                    // argument, such as $, gives null.
                    if (int.TryParse(numericCode, out _))
                    {
                        Debug.Log($"Extracted Numeric Six-Digit Code: {numericCode}");
                        return numericCode;
                    }
                }
            }

            Debug.LogWarning($"No valid numeric Six-Digit Code found in line: {line}");
            return null;
        }

        /// <summary>
        /// Extract the MemberID from a line like:
        /// IFCPROPERTYSINGLEVALUE('MemberID', ... IFCTEXT('2_NH_1_1_1'), $);
        /// </summary>
        private string ExtractMemberIdFromIFCLine(string line)
        {
            if (line.Contains("IFCTEXT('"))
            {
                // startIndex points past the marker, so it is positive whenever the marker exists.
                // endIndex is the first "')" after it, and the ID is the trimmed text in between.
                int startIndex = line.IndexOf("IFCTEXT('") + "IFCTEXT('".Length;
                int endIndex = line.IndexOf("')", startIndex);

                if (startIndex > 0 && endIndex > startIndex)
                {
                    string memberId = line.Substring(startIndex, endIndex - startIndex).Trim();
                    Debug.Log($"Extracted Member ID: {memberId}");
                    return memberId;
                }
            }

            Debug.LogWarning($"No Member ID found in line: {line}");
            return null;
        }

        /// <summary>
        /// Get the Six-Digit code mapped to a member, or null if the member has none.
        /// </summary>
        private string GetSixDigitCodeOrNull(string memberId)
        {
            // Returns null for an unknown member, which FindGameObjectBySixDigitCode treats as not
            // found after logging a warning.
            return _memberIdToSixDigits.TryGetValue(memberId, out string sixDigitCode) ? sixDigitCode : null;
        }

        /// <summary>
        /// Find a scene GameObject whose name contains the given Six-Digit code.
        /// </summary>
        private GameObject FindGameObjectBySixDigitCode(string sixDigitCode)
        {
            if (string.IsNullOrEmpty(sixDigitCode))
            {
                Debug.LogWarning("Six-Digit Code is null or empty.");
                return null;
            }

            // Searches every active loaded GameObject on each call and returns the first whose
            // name contains the code anywhere. The order of FindObjectsOfType results is not
            // defined.
            GameObject[] gameObjects = UnityEngine.Object.FindObjectsOfType<GameObject>();
            foreach (var go in gameObjects)
            {
                if (go.name.Contains(sixDigitCode))
                {
                    Debug.Log($"Found GameObject '{go.name}' for Six-Digit Code: {sixDigitCode}");
                    return go;
                }
            }

            Debug.LogWarning($"No GameObject found containing Six-Digit Code: {sixDigitCode}");
            return null;
        }

        // === Joint Creation ===
        /// <summary>
        /// Create a member-to-member hinge joint at a shared node’s location.
        /// </summary>
        private void CreateMemberToMemberHinge(GameObject memberA, GameObject memberB, Vector3 sharedWorldPosition)
        {
            // Convert shared position to local coordinates for each member
            Vector3 localPosInA = memberA.transform.InverseTransformPoint(sharedWorldPosition);
            // Both anchors come from the same world point, so they coincide when the joint is
            // created. This path passes false for the start-node flag.
            Vector3 localPosInB = memberB.transform.InverseTransformPoint(sharedWorldPosition);

            // Attach member B to A
            AddCustomLimitedHingeJoint(
                memberA,
                memberB,
                localPosInA,
                localPosInB,
                false
            );

            Debug.Log(
                $"Created member-to-member hinge joint between '{memberA.name}' and '{memberB.name}' at shared position: {sharedWorldPosition}"
            );
        }

        /// <summary>
        /// Create a hinge joint between a member and a node at the node’s exact world position.
        /// </summary>
        private void AddMemberNodeHingeJoint(GameObject memberObject, GameObject nodeObject, bool isStartNode)
        {
            // Node's world position
            Vector3 nodeWorldPos = nodeObject.transform.position;

            // Convert that node position to the member’s local space
            Vector3 localPosInMember = memberObject.transform.InverseTransformPoint(nodeWorldPos);

            // For the node, zero local offset
            Vector3 localPosInNode = Vector3.zero;

            // The node's anchor is its own origin, which is its world position, so both anchors
            // sit on the node centre.
            AddCustomLimitedHingeJoint(
                memberObject,
                nodeObject,
                localPosInMember,
                localPosInNode,
                isStartNode
            );
        }


        // Mapping from MemberID (NH_ID) to Six-Digit Code
        private readonly Dictionary<string, string> _memberIdToSixDigits = new Dictionary<string, string>();

        // Mapping from Six-Digit Code to found GameObject
        private readonly Dictionary<string, GameObject> _sixDigitToGameObject = new Dictionary<string, GameObject>();

        // To track node modes: e.g. nodeModeDict["1"] = NodeMode.YellowNode
        private Dictionary<string, NodeMode> nodeModeDict = new Dictionary<string, NodeMode>();

        /// <summary>
        /// Basic data structure for member items in the XML.
        /// </summary>
        public class MemberData
        {
            /// <summary>
            /// All three values are the raw strings from the XML and cannot change after
            /// construction. Node numbers stay strings and are converted with int.Parse wherever a
            /// position is needed.
            /// </summary>
            public string MemberNo { get; }
            public string NodeStart { get; }
            public string NodeEnd { get; }

            public MemberData(string memberNo, string nodeStart, string nodeEnd)
            {
                MemberNo = memberNo;
                NodeStart = nodeStart;
                NodeEnd = nodeEnd;
            }
        }
    }
}
