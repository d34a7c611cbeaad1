/*
 * Base for every event the router carries: a bag of named string attributes plus the local time of
 * creation. Attribute names are compared without regard to case, and a name that is not present
 * reads back as null. Subclasses inherit the attribute storage and must carry the Serializable
 * attribute themselves.
 */
using System;
using System.Collections.Specialized;


namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// The <c>Event</c> class serves as the base class from which
	/// all other events should be derived.  It implements the ability to
	/// store a set of named attributes of event information.
	/// </summary>
	/// <remarks>
	/// Remember to also declare any base class Event derived classes as Serializable
	/// </remarks>
    [Serializable]
	public class Event
	{
		/// <summary>
		/// Creates a new instance of the Event class
		/// </summary>
		public Event()
		{
            // Passing true makes keys case-insensitive, so "Host" and "host" address the same
            // attribute.
            dictionary = new HybridDictionary(true);			// ignore case
			// Local time, captured once at construction; there is no setter.
			timeStamp = DateTime.Now;
		}

		/// <summary>
		/// Accesses a particular event attribute
		/// </summary>
		public string this[string key]
		{
			get
			{
	            // The "as string" cast means a missing key gives null.
	            return dictionary[key] as string;
			}
			
			set
			{
				// Assigning overwrites any earlier value for the same key. Assigning null stores
				// null, which filters treat as absent.
				dictionary[key] = value;
			}
		}

		/// <summary>
		/// Get the creation time of this event
		/// </summary>
        public DateTime CreationTime
		{
			get { return timeStamp; }
		}



		HybridDictionary	dictionary;
		DateTime			timeStamp;

	}
}
