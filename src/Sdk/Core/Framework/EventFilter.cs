/*
 * Builds composable predicates over an Event's attributes. Static factory methods create equals,
 * exists, and, or and not nodes, and these can be nested into a tree that Matches evaluates
 * recursively. EventRouter subscriptions call Matches on each published event that has the
 * subscribed type. Attribute lookups go through the Event indexer, which ignores the case of names
 * and reads a missing attribute as null. Every node type is Serializable, so a whole filter tree
 * can be serialized together.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// Base class for filter expressions that decide whether an event matches.
	/// </summary>
    [Serializable]
	public abstract class EventFilter
	{
		/// <summary>
		/// Returns true when the event satisfies this node; composite nodes decide by calling
		/// Matches on their children.
		/// </summary>
		public abstract bool Matches(Event evt);

		/// <summary>
		/// Creates a new equals-filter using the given name and value.  This  
		/// filter matches all events where an attribute of the given name has
		/// a value equal to the supplied value, ignoring case.
		/// </summary>
		/// <param name="name">The name of the attribute to filter on</param>
		/// <param name="val">The value of the attribute to filter on</param>
		/// <returns>The expression created</returns>
		public static EventFilter Equals( string name, string val )
		{
			// Because both parameters are strings, a call like EventFilter.Equals("a", "b") binds
			// to this factory rather than to object.Equals(object, object).
			return new EventEqualsFilter( name, val );
		}

		/// <summary>
		/// Creates a new exists-filter using the given attribute name.  This 
		/// filter matches all events that contain an attribute with the given
		/// name, regardless of its value.
		/// </summary>
		/// <param name="name">The name of the attribute to filter on</param>
		/// <returns>The expression created</returns>
		public static EventFilter AttributeExists( string name )
		{
			return new EventAttributeExistsFilter( name );
		}

		/// <summary>
		/// Creates an and-filter using the given filters.  This filter
		/// chains together two existing filters.  Logically, an event will
		/// match this filter if it will match both filter it contains.
		/// </summary>
		/// <param name="filter1">The first filter to evaluate</param>
		/// <param name="filter2">The second filter to evaluate</param>
		/// <returns>The expression created</returns>
		public static EventFilter And( EventFilter filter1, EventFilter filter2 )
		{
			return new EventAndFilter( filter1, filter2 );
		}

		/// <summary>
		/// Creates an or-filter using the given filters.  This filter
		/// chains together two existing filters.  Logically, an event will
		/// match this filter if it matches one or both filters it contains.
		/// </summary>
		/// <param name="filter1">The first filter to evaluate</param>
		/// <param name="filter2">The second filter to evaluate</param>
		/// <returns>The expression created</returns>
		public static EventFilter Or( EventFilter filter1, EventFilter filter2 )
		{
			return new EventOrFilter( filter1, filter2 );
		}

		/// <summary>
		/// Creates a new not-filter using the given filter.  This filter
		/// evaluates another filter and inverts its result.  In other
		/// words, this filter matches an event when the provided filter 
		/// does not match an event, and visa-versa.
		/// </summary>
		/// <param name="filter">The filter to invert</param>
		/// <returns>The expression created</returns>
		public static EventFilter Not( EventFilter filter )
		{
			return new EventNotFilter( filter );
		}
	}

	#region Derived filter classes.  The following classes represent
	//			the various filter expresion types.

    [Serializable]
	internal class EventAndFilter : EventFilter
	{
		EventFilter filter1;
		EventFilter filter2;

		public EventAndFilter( EventFilter filter1, EventFilter filter2 )
		{
			this.filter1 = filter1;
			this.filter2 = filter2;
		}

		public override bool Matches( Event evt )
		{
			// Short-circuits: filter2 is never evaluated when filter1 rejects the event.
			return ( filter1.Matches(evt) && filter2.Matches(evt) );
		}
	}

    [Serializable]
	internal class EventOrFilter : EventFilter
	{
		EventFilter filter1;
		EventFilter filter2;

		public EventOrFilter( EventFilter filter1, EventFilter filter2 )
		{
			this.filter1 = filter1;
			this.filter2 = filter2;
		}

		public override bool Matches( Event evt )
		{
			// Short-circuits: filter2 is evaluated only when filter1 rejects the event.
			return ( filter1.Matches(evt) || filter2.Matches(evt) );
		}
	}

    [Serializable]
	internal class EventEqualsFilter : EventFilter
	{
		string name;
		string val;

		public EventEqualsFilter( string name, string val )
		{
			this.name = name;
			this.val = val;
		}

		public override bool Matches( Event evt )
		{
			// Attribute names are matched without regard to case by the Event indexer; an absent
			// attribute, or one whose value is not a string, reads as null.
			string eventValue = evt[name];
            // null only matches null
            if (eventValue == null && val==null)
            {
                return true;
            } 
            // Exactly one side is null, so the values differ; for example, filtering on "state"
            // equal to "up" rejects an event that has no "state" attribute.
            if (eventValue == null || val == null)
            {
                return false;
            }

			// Both sides are uppercased with the current culture before comparing, so "Up" matches
			// "UP".
			return eventValue.ToUpper().Equals( val.ToUpper() );
		}
	}

    [Serializable]
	internal class EventAttributeExistsFilter : EventFilter
	{
		string name;

		public EventAttributeExistsFilter( string name )
		{
			this.name = name;
		}

		public override bool Matches( Event evt )
		{
			// An attribute explicitly set to null counts as absent, the same as one that was never
			// set.
			return ( evt[name] != null );
		}
	}

    [Serializable]
	internal class EventNotFilter : EventFilter
	{
		EventFilter filter;

		public EventNotFilter( EventFilter filter )
		{
			this.filter = filter;
		}

		public override bool Matches( Event evt )
		{
			// Inverts the inner result, so Not(AttributeExists("x")) matches every event without a
			// non-null "x".
			return ! filter.Matches( evt );
		}
	}

	#endregion
}
