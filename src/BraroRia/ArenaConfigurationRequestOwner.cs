/*
 * Batches arena-rank lookups for player IDs into game network requests and routes the server's
 * replies back to whoever asked. ArenaConfigurationLookupService connects the game to
 * ArenaConfigurationRequestOwner: it supplies the send routine, a result store that receives
 * public results, and a change notification. The owner keeps one flight per player, shared by
 * every request for that player. It sends at most ParallelLimit flights at a time after a short
 * batch window, and fails each flight that outlives its 20-second deadline. A player whose sent
 * request was abandoned is quarantined until a reply for that player arrives or the session is
 * reset. The host must call Tick regularly, and TryGetNextDispatchAt says when the next call is
 * due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace BraroRia
{
    internal sealed class ArenaConfigurationLookupService : IArenaConfigurationRequests
    {
        private readonly ArenaConfigurationRequestOwner owner;
        private readonly ArenaConfigurationResultStore resultStore = new ArenaConfigurationResultStore();
        private bool enabled;

        internal ArenaConfigurationLookupService()
        {
            // Public commands publish their outcome into resultStore. Private requests report only
            // through their own completion callback.
            owner = new ArenaConfigurationRequestOwner(Send, resultStore.Publish, resultStore.Remove,
                () => PureAidRuntime.NotifyRuntimeChanged("arena-query-admission"),
                error => SpooferPlugin.LogFilteredWarning("ARENA owner failure: " + error.GetType().Name));
        }

        internal int ResultSerial => resultStore.Serial;
        internal bool HasPending => owner.HasPending;

        internal void Enable()
        {
            enabled = true;
            owner.Enable();
        }

        internal void Cancel(int serial) => owner.Cancel(serial);

        internal bool TryGetNextDispatchAt(out float dispatchAt) => owner.TryGetNextDispatchAt(out dispatchAt);

        internal void Start(ArenaConfigurationCommand command)
        {
            // A serial that already has a stored result is not requested again. Cancel removes
            // that stored result.
            if (!enabled || command == null || resultStore.Contains(command.Serial)) return;
            // If the reply hook cannot be installed, the command fails at once with
            // hook_unavailable, because no reply could ever be matched to it.
            if (EnsureReplyHook()) owner.Start(command, UnityEngine.Time.realtimeSinceStartup);
            else owner.Reject(command, "arena_reply_hook_unavailable");
        }

        public IDisposable Request(ArenaConfigurationCommand command, Action<ArenaConfigurationResult> completion)
        {
            // When disabled, this returns null without calling completion. Callers must not wait
            // for a callback in that case.
            if (!enabled) return null;
            if (EnsureReplyHook()) return owner.Request(command, UnityEngine.Time.realtimeSinceStartup, completion);
            completion(new ArenaConfigurationResult
            {
                CommandSerial = command.Serial,
                PlayerId = command.PlayerId,
                Status = "hook_unavailable",
                Detail = "arena_reply_hook_unavailable"
            });
            // When the hook is unavailable, completion has already run synchronously before the
            // null is returned.
            return null;
        }

        private static bool EnsureReplyHook()
        {
            return PlayerLookupHooks.EnsureArenaConfigurationInstalled(SpooferPlugin.HarmonyInstance);
        }
        internal void Reject(ArenaConfigurationCommand command, string detail) => owner.Reject(command, detail);

        internal void Tick(float now) => owner.Tick(now);

        /// <summary>
        /// Sends one message listing one player ID per command. DispatchQueued passes exactly one
        /// command per player, so no ID repeats.
        /// </summary>
        private static bool Send(IReadOnlyList<ArenaConfigurationCommand> commands)
        {
            var request = new Protomsg.MsgCL2GSFreeArenaPlayerRankRequest();
            for (int i = 0; i < commands.Count; i++) request.PlayerId.Add(commands[i].PlayerId);
            return IGG.Game.Managers.Network.NetworkMgr.SendMsg(request.Cast<Google.Protobuf.IMessage>());
        }

        internal bool HandleReply(Protomsg.MsgGS2CLFreeArenaPlayerRankReply reply)
        {
            if (reply == null) return false;
            // Error or empty replies carry no player ID and cannot be matched to a request.
            // Pending requests are left alone and fail at their own deadline instead.
            if (reply.ErrorCode != 0 || reply.PlayerRank == null || reply.PlayerRank.Count == 0)
            {
                if (owner.HasPending)
                    SpooferPlugin.LogFilteredWarning(
                        "ARENA unidentified reply: code=" + reply.ErrorCode +
                        ", count=" + (reply.PlayerRank?.Count ?? 0) +
                        "; awaiting player-correlated reply until individual deadline.");
                return false;
            }
            var identified = false;
            for (int i = 0; i < reply.PlayerRank.Count; i++)
            {
                var rank = reply.PlayerRank[i];
                if (rank?.ShowInfo != null)
                {
                    // Every rank entry is offered to the owner. The method returns true if at
                    // least one entry matched a sent flight or a quarantined player. The closure
                    // builds one result per waiting subscriber from the same rank entry.
                    identified |= owner.Accept(
                        rank.ShowInfo.PlayerId,
                        command => ArenaConfigurationFormatter.BuildResult(command, rank, command.IncludeDetails),
                        UnityEngine.Time.realtimeSinceStartup);
                }
            }
            return identified;
        }

        internal void CancelPending(string detail) => owner.ResetSession(detail);

        internal string BuildResultsJson() => resultStore.BuildJson();

        /// <summary>
        /// Quarantined IDs are written as invariant-culture strings. A 64-bit ID could lose
        /// precision if a JSON reader treated it as a number.
        /// </summary>
        internal string BuildAvailabilityJson() => JsonSerializer.Serialize(new
        {
            can_accept = owner.CanAcceptRequests,
            quarantined = owner.QuarantinedPlayers.Select(id => id.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()
        });

        internal void Cleanup()
        {
            // The service is disabled first, so calls to Start and Request return early while the
            // owner and the store are being cleared.
            enabled = false;
            owner.Cleanup();
            resultStore.Clear();
        }
    }

    internal sealed class ArenaConfigurationRequestOwner
    {
        /// <summary>
        /// ParallelLimit is the number of flights that may be sent and awaiting a reply at one
        /// time. BatchWindowSeconds is the delay that gathers new players into a single send.
        /// </summary>
        internal const int ParallelLimit = 10;
        internal const float BatchWindowSeconds = 0.05f;
        /// <summary>
        /// Once RetiredLimit players are quarantined, every new request is refused until
        /// ResetSession clears the set.
        /// </summary>
        private const int RetiredLimit = 128;
        private const int MaximumRequests = 256;

        /// <summary>
        /// Each accepted request is one Subscription, keyed by ticket. Public subscriptions are
        /// also indexed by command serial in publicRequests.
        /// </summary>
        private sealed class Subscription
        {
            internal long Ticket;
            internal ArenaConfigurationCommand Command;
            internal Action<ArenaConfigurationResult> Complete;
            internal bool Public;
        }

        /// <summary>
        /// One Flight exists per player ID. Deadline starts as a queue timeout of 20 seconds after
        /// creation and is reset to 20 seconds after the send.
        /// </summary>
        private sealed class Flight
        {
            internal bool Sent;
            internal float Deadline;
            internal readonly HashSet<long> Tickets = new HashSet<long>();
        }

        private readonly Func<IReadOnlyList<ArenaConfigurationCommand>, bool> send;
        private readonly Action<ArenaConfigurationResult> publish;
        private readonly Action<int> removeResult;
        private readonly Action changed;
        private readonly Action<Exception> reportFailure;
        private readonly Dictionary<long, Subscription> requests = new Dictionary<long, Subscription>();
        private readonly Dictionary<int, long> publicRequests = new Dictionary<int, long>();
        private readonly Dictionary<ulong, Flight> flights = new Dictionary<ulong, Flight>();
        /// <summary>
        /// These players had a request sent that was then abandoned. A late reply for them is
        /// absorbed by Accept rather than delivered to a newer request.
        /// </summary>
        private readonly HashSet<ulong> retiredPlayers = new HashSet<ulong>();
        private long nextTicket;
        /// <summary>
        /// Reset and cleanup increase generation. Delivery loops stop when it changes, because a
        /// completion may have reset the owner while the loop was running.
        /// </summary>
        private long generation;
        private bool enabled = true;
        /// <summary>
        /// flushAt is the time of the next dispatch. float.MaxValue means no dispatch is scheduled.
        /// </summary>
        private float flushAt = float.MaxValue;

        internal ArenaConfigurationRequestOwner(Func<IReadOnlyList<ArenaConfigurationCommand>, bool> send,
            Action<ArenaConfigurationResult> publish, Action<int> removeResult, Action changed = null,
            Action<Exception> reportFailure = null)
        {
            this.send = send ?? throw new ArgumentNullException(nameof(send));
            this.publish = publish ?? throw new ArgumentNullException(nameof(publish));
            this.removeResult = removeResult ?? throw new ArgumentNullException(nameof(removeResult));
            this.changed = changed ?? (() => { });
            this.reportFailure = reportFailure ?? (_ => { });
        }

        internal bool HasPending => requests.Count != 0;
        internal bool CanAcceptRequests => enabled && retiredPlayers.Count < RetiredLimit &&
                                           requests.Count < MaximumRequests;
        internal ulong[] QuarantinedPlayers => retiredPlayers.OrderBy(id => id).ToArray();
        internal int ActiveCount => requests.Count;

        internal void Enable()
        {
            if (enabled) return;
            enabled = true;
            changed();
        }

        internal void Start(ArenaConfigurationCommand command, float now)
        {
            // publicRequests.Add would throw on a repeated serial, so a serial that is still
            // pending is ignored here.
            if (command != null && publicRequests.ContainsKey(command.Serial)) return;
            Add(command, now, publish, isPublic: true);
        }

        internal IDisposable Request(ArenaConfigurationCommand command, float now, Action<ArenaConfigurationResult> completion)
        {
            if (completion == null) throw new ArgumentNullException(nameof(completion));
            return new Lease(this, Add(command, now, completion, isPublic: false));
        }

        /// <summary>
        /// Returns the new ticket, or 0 when no request was recorded. Tickets start at 1, so 0 is
        /// never a real ticket.
        /// </summary>
        private long Add(ArenaConfigurationCommand command, float now, Action<ArenaConfigurationResult> completion,
            bool isPublic)
        {
            // A disabled owner, a null command or an invalid command is dropped without calling
            // completion.
            if (!enabled || command == null || !command.IsValid) return 0;
            // Refusals are checked in this order: not metadata-only, quarantine full, player
            // quarantined, queue full. The first reason that applies is delivered as an
            // "unavailable" failure.
            string rejection = !command.MetadataOnly
                ? "resource_ids_required"
                : retiredPlayers.Count >= RetiredLimit
                    ? "fresh_game_session_required"
                    : retiredPlayers.Contains(command.PlayerId)
                        ? "previous_player_request_not_drained"
                        : requests.Count >= MaximumRequests
                            ? "arena_request_queue_full"
                            : null;
            if (rejection != null)
            {
                Deliver(completion, Failure(command, "unavailable", rejection));
                return 0;
            }
            if (nextTicket == long.MaxValue) throw new InvalidOperationException("Arena request ticket exhausted.");
            long ticket = ++nextTicket;
            // A stored copy is used so later changes to the caller's command object cannot affect
            // the queued request.
            var normalized = new ArenaConfigurationCommand
            {
                Serial = command.Serial,
                PlayerId = command.PlayerId,
                MetadataOnly = true,
                IncludeDetails = command.IncludeDetails,
                CreatedUtc = command.CreatedUtc
            };
            requests.Add(ticket, new Subscription { Ticket = ticket, Command = normalized, Complete = completion, Public = isPublic });
            if (isPublic) publicRequests.Add(normalized.Serial, ticket);
            // A second request for the same player joins the existing flight, whether it is queued
            // or already sent. No extra send happens.
            if (!flights.TryGetValue(normalized.PlayerId, out var flight))
            {
                flight = new Flight { Deadline = now + 20f };
                flights.Add(normalized.PlayerId, flight);
                // A dispatch is scheduled only while there is a free parallel slot. For example, a
                // new player at now=3.0 with 4 flights sent sets flushAt to min(flushAt, 3.05).
                if (flights.Values.Count(value => value.Sent) < ParallelLimit)
                    flushAt = Math.Min(flushAt, now + BatchWindowSeconds);
            }
            flight.Tickets.Add(ticket);
            changed();
            return ticket;
        }

        internal void Reject(ArenaConfigurationCommand command, string detail)
        {
            // Published failures are suppressed while the same serial is still pending, so they
            // cannot overwrite that request's outcome.
            if (enabled && command?.IsValid == true && !publicRequests.ContainsKey(command.Serial))
                Deliver(publish, Failure(command, "hook_unavailable", detail));
        }

        internal bool Accept(ulong playerId, Func<ArenaConfigurationCommand, ArenaConfigurationResult> format, float now)
        {
            if (!enabled) return false;
            // A reply for a quarantined player only releases the quarantine. No current subscriber
            // receives it.
            if (retiredPlayers.Remove(playerId))
            {
                changed();
                return true;
            }
            // A reply for a player whose flight has not been sent yet cannot answer it, so the
            // flight stays queued.
            if (!flights.TryGetValue(playerId, out var flight) || !flight.Sent) return false;
            long owner = generation;
            // The flight is removed before any callback runs, so a completion that calls back into
            // the owner sees the player as finished.
            var subscribers = TakeFlight(playerId, now);
            for (int i = 0; i < subscribers.Length; i++)
            {
                if (!enabled || generation != owner) break;
                ArenaConfigurationResult result;
                try
                {
                    result = format(subscribers[i].Command);
                    // Every successful result gets this Detail, whatever the formatter set.
                    result.Detail = "resource_ids_only";
                }
                catch (Exception error)
                {
                    Report(error);
                    result = Failure(subscribers[i].Command, "format_failed", error.GetType().Name);
                }
                Deliver(subscribers[i].Complete, result);
            }
            return true;
        }

        internal bool TryGetNextDispatchAt(out float at)
        {
            // The earliest of flushAt and every flight deadline. For example, flushAt 5.05 with
            // deadlines 12.0 and 8.0 gives 5.05. The method returns false when nothing is
            // scheduled or the owner is disabled.
            at = flushAt;
            foreach (var flight in flights.Values) at = Math.Min(at, flight.Deadline);
            return enabled && at < float.MaxValue;
        }

        internal void Tick(float now)
        {
            if (!enabled) return;
            // Flights are iterated from a copy because completions may add or remove flights. The
            // identity check skips a flight that was replaced during this loop.
            foreach (var pair in flights.ToArray())
            {
                if (!enabled) return;
                if (!flights.TryGetValue(pair.Key, out var current) || !ReferenceEquals(current, pair.Value) || now < current.Deadline) continue;
                bool wasSent = pair.Value.Sent;
                // A sent flight that times out quarantines its player, because the server may
                // still reply later. A flight that was never sent does not.
                if (wasSent) retiredPlayers.Add(pair.Key);
                long owner = generation;
                var subscribers = TakeFlight(pair.Key, now);
                for (int i = 0; i < subscribers.Length; i++)
                {
                    if (!enabled || generation != owner) break;
                    Deliver(subscribers[i].Complete, Failure(subscribers[i].Command, "timeout",
                        wasSent ? "arena_reply_not_identified_before_deadline" : "arena_dispatch_queue_timeout"));
                }
            }
            if (enabled && now >= flushAt) DispatchQueued(now);
        }

        private void DispatchQueued(float now)
        {
            // Free slots are ParallelLimit minus the flights already sent. For example, with 7
            // sent and 5 queued, only 3 are taken, in dictionary enumeration order.
            int capacity = ParallelLimit - flights.Values.Count(value => value.Sent);
            var batch = flights.Where(pair => !pair.Value.Sent).Take(Math.Max(0, capacity)).ToArray();
            // flushAt is reset before sending. Any flight left queued is rescheduled when
            // TakeFlight or CancelTicket frees a slot.
            flushAt = float.MaxValue;
            if (batch.Length == 0) return;
            foreach (var pair in batch)
            {
                // Flights are marked sent with a fresh deadline before send runs, so even a send
                // that throws leaves them in a consistent state.
                pair.Value.Sent = true;
                pair.Value.Deadline = now + 20f;
            }
            try
            {
                // All tickets in a flight share one player ID, so the first ticket's command
                // stands for the whole flight.
                var commands = batch.Select(pair => requests[pair.Value.Tickets.First()].Command).ToArray();
                // A false return means nothing went out, so the players are not quarantined. An
                // exception leaves the outcome unknown, so the batch is failed as uncertain and
                // its players are quarantined.
                if (!send(commands)) FailBatch(batch, uncertain: false, now,
                    "native_send_returned_false");
            }
            catch (Exception error)
            {
                Report(error);
                FailBatch(batch, uncertain: true, now, "native_send_outcome_unknown");
            }
        }

        private void FailBatch(KeyValuePair<ulong, Flight>[] batch, bool uncertain, float now, string detail)
        {
            foreach (var pair in batch)
            {
                ulong player = pair.Key;
                // A completion may have reset the session and requested this player anew; only the
                // batch's own flight is failed.
                if (!flights.TryGetValue(player, out var current) || !ReferenceEquals(current, pair.Value)) continue;
                if (uncertain) retiredPlayers.Add(player);
                long owner = generation;
                var subscribers = TakeFlight(player, now);
                for (int i = 0; i < subscribers.Length; i++)
                {
                    if (!enabled || generation != owner) break;
                    Deliver(subscribers[i].Complete, Failure(subscribers[i].Command, "send_failed", detail));
                }
            }
        }

        private Subscription[] TakeFlight(ulong player, float now)
        {
            var flight = flights[player];
            flights.Remove(player);
            // Every ticket in a flight must still be in requests. RemoveRequest and CancelTicket
            // keep both collections in step.
            var subscribers = flight.Tickets.Select(ticket => requests[ticket]).ToArray();
            foreach (var subscriber in subscribers) RemoveRequest(subscriber);
            // Removing a flight may free a parallel slot, so any queued flight is scheduled within
            // the batch window.
            if (flights.Values.Any(value => !value.Sent)) flushAt = Math.Min(flushAt, now + BatchWindowSeconds);
            changed();
            return subscribers;
        }

        private void RemoveRequest(Subscription request)
        {
            requests.Remove(request.Ticket);
            if (request.Public) publicRequests.Remove(request.Command.Serial);
        }

        private void CancelTicket(long ticket)
        {
            // Ticket 0 comes from a rejected Add. An unknown ticket has already completed or been
            // reset.
            if (ticket == 0 || !requests.TryGetValue(ticket, out var request)) return;
            RemoveRequest(request);
            // A live ticket always has its player's flight in flights, so this lookup does not
            // fail.
            var flight = flights[request.Command.PlayerId];
            flight.Tickets.Remove(ticket);
            if (flight.Tickets.Count == 0)
            {
                flights.Remove(request.Command.PlayerId);
                // Cancelling the last subscriber of a sent flight quarantines the player, because
                // the server's reply may still arrive.
                if (flight.Sent) retiredPlayers.Add(request.Command.PlayerId);
                // Setting flushAt to 0 makes the next Tick dispatch the queued flights at once.
                if (flights.Values.Any(value => !value.Sent)) flushAt = 0f;
            }
            if (flights.Count == 0) flushAt = float.MaxValue;
            changed();
        }

        internal void Cancel(int serial)
        {
            if (publicRequests.TryGetValue(serial, out long ticket)) CancelTicket(ticket);
            // The stored result is removed even when no request was pending for this serial.
            removeResult(serial);
        }

        internal void ResetSession(string detail)
        {
            var abandoned = requests.Values.ToArray();
            requests.Clear();
            publicRequests.Clear();
            flights.Clear();
            retiredPlayers.Clear();
            flushAt = float.MaxValue;
            // generation is raised and every collection cleared before the callbacks run. A reset
            // started from inside a completion then stops this loop.
            generation++;
            long owner = generation;
            changed();
            for (int i = 0; i < abandoned.Length; i++)
            {
                if (!enabled || generation != owner) break;
                Deliver(abandoned[i].Complete, Failure(abandoned[i].Command, "session_changed", detail));
            }
        }

        internal void Cleanup()
        {
            // Sent flights are quarantined before the state is cleared, so the quarantine is still
            // in force if Enable is called later. No completion is delivered here.
            foreach (var pair in flights) if (pair.Value.Sent) retiredPlayers.Add(pair.Key);
            generation++;
            enabled = false;
            requests.Clear();
            publicRequests.Clear();
            flights.Clear();
            flushAt = float.MaxValue;
            changed();
        }

        /// <summary>
        /// Exceptions from a callback are reported and swallowed, so one failing subscriber cannot
        /// stop delivery to the others.
        /// </summary>
        private void Deliver(Action<ArenaConfigurationResult> completion, ArenaConfigurationResult result)
        {
            try { completion(result); }
            catch (Exception error) { Report(error); }
        }

        private void Report(Exception error)
        {
            try { reportFailure(error); }
            catch { }
        }

        private static ArenaConfigurationResult Failure(ArenaConfigurationCommand command, string status, string detail)
        {
            return new ArenaConfigurationResult { CommandSerial = command.Serial, PlayerId = command.PlayerId, Status = status, Detail = detail };
        }

        private sealed class Lease : IDisposable
        {
            private ArenaConfigurationRequestOwner owner;
            private readonly long ticket;

            internal Lease(ArenaConfigurationRequestOwner owner, long ticket)
            {
                this.owner = owner;
                this.ticket = ticket;
            }

            /// <summary>
            /// Dispose clears owner before cancelling, so a second Dispose does nothing. A lease
            /// holding ticket 0 never cancels anything.
            /// </summary>
            public void Dispose()
            {
                var current = owner;
                owner = null;
                current?.CancelTicket(ticket);
            }
        }
    }
}
