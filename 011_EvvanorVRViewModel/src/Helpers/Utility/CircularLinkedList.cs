/*
 * Extension methods that move to the next or previous node of a LinkedList<T>, wrapping from the
 * last node to the first and back.
 */
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    // Provides Circular Doubly-linked list functionality
    public static class CircularLinkedList
    {
        public static LinkedListNode<T> NextCircular<T>(this LinkedListNode<T> currentNode)
        {
            // A null node, or one no longer in a list, gives null instead of a neighbour.
            if (currentNode?.List == null)
            {
                return null;
            }

            return currentNode.Next ?? currentNode.List.First;
        }

        public static LinkedListNode<T> PreviousCircular<T>(this LinkedListNode<T> currentNode)
        {
            if (currentNode?.List == null)
            {
                return null;
            }

            return currentNode.Previous ?? currentNode.List.Last;
        }
    }
}
