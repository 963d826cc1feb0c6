/*
 * Represents a statement that attaches a listener expression to an event reference. Two such
 * statements are equal when both the event and the listener are equal.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class AttachEventStatement : Statement, IAttachEventStatement, IStatement
	{
		private IEventReferenceExpression @event;
		private IExpression listener;

		public IEventReferenceExpression Event
		{
			get
			{
				return @event;
			}
			set
			{
				@event = value;
			}
		}

		public IExpression Listener
		{
			get
			{
				return listener;
			}
			set
			{
				listener = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IAttachEventStatement attachEventStatement = obj as IAttachEventStatement;
			if (attachEventStatement != null)
			{
				if (!Event.Equals(attachEventStatement.Event))
				{
					return false;
				}
				if (!Listener.Equals(attachEventStatement.Listener))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Needs both Event and Listener set. The sum agrees with Equals, since equal
			// statements have equal parts.
			return Event.GetHashCode() + Listener.GetHashCode();
		}

		public override int StartIlOffset
		{
			get
			{
				// The listener's offset is used when it is 0 or more; otherwise the statement's
				// own IlOffset applies through Statement.
				int num = listener.StartIlOffset;
				if (num >= 0)
				{
					return num;
				}
				return base.StartIlOffset;
			}
		}
	}
}
