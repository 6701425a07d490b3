/*
 * Relative request paths for a storage and matching service. The first two are fixed collection
 * paths. The rest are composite-format templates whose numbered slots take identifiers or paging
 * values.
 */
namespace GarvaNex.Luna3Recognition
{
    public static class Constants
    {
        public const string Descriptors = "/storage/descriptors";
        public const string Persons = "/storage/persons";

        public const string Person = "/storage/persons/{0}";
        /// <summary>
        /// Slot {0} fills the list path segment, {1} the page_size value and {2} the page value, in
        /// that order.
        /// </summary>
        public const string List = "/storage/lists/{0}?page_size={1}&page={2}";
        public const string GetPortraits = "/storage/portraits/{0}";
        public const string GetDescriptors = "/storage/persons/{0}/linked_descriptors";
        public const string Verify = "/matching/verify?descriptor_id={0}&person_id={1}";
        /// <summary>
        /// The detach and attach templates differ only in the do query value, so choosing the wrong
        /// constant reverses the operation.
        /// </summary>
        public const string DetachDescriptor = "/storage/persons/{0}/linked_descriptors?descriptor_id={1}&do=detach";
        public const string DetachList = "/storage/persons/{0}/linked_lists?list_id={1}&do=detach";
        public const string AttachDescriptor = "/storage/persons/{0}/linked_descriptors?descriptor_id={1}&do=attach";
        public const string AttachList = "/storage/persons/{0}/linked_lists?list_id={1}&do=attach";
    }
}
