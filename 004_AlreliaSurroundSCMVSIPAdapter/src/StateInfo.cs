/*
 * Two plain data types used by the state cache: a file's workflow ID, state ID and override flag,
 * and a workflow's state-name table and transition table, both keyed by state ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    class SSCMVSIPState
    {
        /// <summary>
        /// uint.MaxValue marks an unset ID until SetState runs.
        /// </summary>
        private uint _workflowID = uint.MaxValue;
        private uint _stateID = uint.MaxValue;
        private bool _canOverride = false;
        
        public SSCMVSIPState()
        { }

        public void SetState( uint workflowID, uint stateID, bool canOverride )
        {
            _workflowID = workflowID;
            _stateID = stateID;
            _canOverride = canOverride;
        }

        public uint WorkflowID
        {
            get { return _workflowID; }
        }
        
        public uint StateID
        {
            get { return _stateID; }
        }

        public bool CanOverride
        {
            get { return _canOverride;}
        }
    }

    class SSCMVSIPWorkflow
    {
        /// <summary>
        /// Keys must be boxed uint state IDs: lookups pass uint values and GetAllStateIDs unboxes
        /// keys as uint, so int keys would never match.
        /// </summary>
        private Hashtable _statesNames;
        /// <summary>
        /// Maps a state ID to a List&lt;uint&gt; of the state IDs it can move to.
        /// </summary>
        private Hashtable _transitions;

        public SSCMVSIPWorkflow( Hashtable stateNames, Hashtable transitions)
        {
            _statesNames = stateNames;
            _transitions = transitions;
        }

        public string GetStateName( uint stateID )
        {
            if (_statesNames.ContainsKey(stateID))
                return (string)_statesNames[stateID];

            return null;
        }

        public List<string> States
        {
            // Builds a new copy on each call; its order follows the hashtable and is not sorted.
            get { return new List<string>(_statesNames.Values.Cast<string>()); }
        }

        public List<uint> GetTransitionIDsForState(uint stateID)
        {
            if (_transitions.ContainsKey(stateID))
                return (List<uint>)_transitions[stateID]; 
            return new List<uint>(); 
        }

        public List<string> GetTransitionsForState(uint stateID)
        {
            List<string> transitions = new List<string>();

            if (_transitions.Contains(stateID))
            {
                List<uint> transitionIDs = (List<uint>)_transitions[stateID];
                foreach (uint id in transitionIDs)
                {
                    // An ID with no entry in the name table adds null to the result.
                    transitions.Add(GetStateName(id));
                }
            }
            return transitions;
        }

        public List<uint> GetAllStateIDs()
        {
            List<uint> ids = new List<uint>();
            IEnumerator iter = _statesNames.Keys.GetEnumerator();
            while (iter.MoveNext())
            {
                    ids.Add((uint)iter.Current);
            }
            return ids;
        }
    }
}
