/*
 * Delegate lists that call their subscribers in the order they were added, with variants for zero
 * to three arguments. Each class pairs a linked list with a dictionary mapping each delegate to
 * its node. Adding a duplicate is therefore ignored, and removal is a lookup plus a node unlink,
 * not a list search. Call walks the list front to back and passes the same arguments to each
 * subscriber.
 */
namespace TMPro
{
	using System;
	using System.Collections.Generic;

	// 事件委托
	public class FastAction
	{
		/// <summary>
		/// Holds the subscribers in call order.
		/// </summary>
		private LinkedList<Action> delegates = new LinkedList<Action>();
		/// <summary>
		/// Maps each delegate to its list node for duplicate checks and direct removal.
		/// </summary>
		private Dictionary<Action, LinkedListNode<Action>> lookup = new Dictionary<Action, LinkedListNode<Action>>();

		//增加一个委托
		public void Add(Action rhs)
		{
			// The check uses delegate equality, so the same method on the same target is added
			// only once.
			if (this.lookup.ContainsKey(rhs))
			{
				return;
			}
			// AddLast returns the new node, which is stored so Remove can unlink it directly.
			this.lookup[rhs] = this.delegates.AddLast(rhs);
		}

		//删除一个委托
		public void Remove(Action rhs)
		{
			LinkedListNode<Action> node;
			// Delegates that were never added are ignored.
			if (this.lookup.TryGetValue(rhs, out node))
			{
				this.lookup.Remove(rhs);
				this.delegates.Remove(node);
			}
		}

		public void Call()
		{
			// Callbacks added during the walk go to the end of the list and are reached in the
			// same pass.
			for (LinkedListNode<Action> node = this.delegates.First; node != null; node = node.Next)
			{
				node.Value();
			}
		}
	}

	// 有参数的事件
	public class FastAction<A>
	{
		/// <summary>
		/// Same structure as the parameterless version, with the argument passed through Call.
		/// </summary>
		private LinkedList<Action<A>> delegates = new LinkedList<Action<A>>();
		private Dictionary<Action<A>, LinkedListNode<Action<A>>> lookup = new Dictionary<Action<A>, LinkedListNode<Action<A>>>();

		public void Add(Action<A> rhs)
		{
			if (this.lookup.ContainsKey(rhs))
			{
				return;
			}
			this.lookup[rhs] = this.delegates.AddLast(rhs);
		}

		public void Remove(Action<A> rhs)
		{
			LinkedListNode<Action<A>> node;
			if (this.lookup.TryGetValue(rhs, out node))
			{
				this.lookup.Remove(rhs);
				this.delegates.Remove(node);
			}
		}

		public void Call(A a)
		{
			for (LinkedListNode<Action<A>> node = this.delegates.First; node != null; node = node.Next)
			{
				node.Value(a);
			}
		}
	}

	// 有2个参数的事件
	public class FastAction<A, B>
	{
		private LinkedList<Action<A, B>> delegates = new LinkedList<Action<A, B>>();
		private Dictionary<Action<A, B>, LinkedListNode<Action<A, B>>> lookup = new Dictionary<Action<A, B>, LinkedListNode<Action<A, B>>>();

		public void Add(Action<A, B> rhs)
		{
			if (this.lookup.ContainsKey(rhs))
			{
				return;
			}
			this.lookup[rhs] = this.delegates.AddLast(rhs);
		}

		public void Remove(Action<A, B> rhs)
		{
			LinkedListNode<Action<A, B>> node;
			if (this.lookup.TryGetValue(rhs, out node))
			{
				this.lookup.Remove(rhs);
				this.delegates.Remove(node);
			}
		}

		public void Call(A a, B b)
		{
			for (LinkedListNode<Action<A, B>> node = this.delegates.First; node != null; node = node.Next)
			{
				node.Value(a, b);
			}
		}
	}

	// 有3个参数的事件
	public class FastAction<A, B, C>
	{
		private LinkedList<Action<A, B, C>> delegates = new LinkedList<Action<A, B, C>>();
		private Dictionary<Action<A, B, C>, LinkedListNode<Action<A, B, C>>> lookup = new Dictionary<Action<A, B, C>, LinkedListNode<Action<A, B, C>>>();

		public void Add(Action<A, B, C> rhs)
		{
			if (this.lookup.ContainsKey(rhs))
			{
				return;
			}
			this.lookup[rhs] = this.delegates.AddLast(rhs);
		}

		public void Remove(Action<A, B, C> rhs)
		{
			LinkedListNode<Action<A, B, C>> node;
			if (this.lookup.TryGetValue(rhs, out node))
			{
				this.lookup.Remove(rhs);
				this.delegates.Remove(node);
			}
		}

		public void Call(A a, B b, C c)
		{
			for (LinkedListNode<Action<A, B, C>> node = this.delegates.First; node != null; node = node.Next)
			{
				node.Value(a, b, c);
			}
		}
	}
}
