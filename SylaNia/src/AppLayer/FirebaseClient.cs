/*
 * Connects the app to Firebase phone sign-in, Realtime Database presence, Storage file transfer
 * and Cloud Messaging topic messages sent over the FCM REST API. Login builds the database and
 * storage references, and most other methods do nothing until it has succeeded. The instance
 * registers itself as the single value listener on every reference it watches, and OnDataChange
 * decides which branch applies by comparing the snapshot reference with the stored ones. Each user
 * publishes two on/off flags under UsersInput and UsersOutput, and keeps contact lists under
 * Friends/<number>/Input and Output. A contact's status is reported only when that contact also
 * lists this user on the opposite side. Results reach the screens through the public events.
 */
namespace SylaNia.AppLayer
{
	using Android.App;
	using Android.Content;
	using Android.Widget;
	using Firebase;
	using Firebase.Auth;
	using Firebase.Database;
	using Firebase.Iid;
	using Firebase.Messaging;
	using Firebase.Storage;
	using global::Plugin.CurrentActivity;
	using Java.Util.Concurrent;
	using RestSharp;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using SylaNia;
	using SylaNia.View;

	/// <summary>
	/// One instance is the phone-auth callback, the database value listener and the storage success
	/// and progress listener, so every task or reference it attaches itself to reports back here
	/// and is told apart by type or reference.
	/// </summary>
	public class FirebaseClient : PhoneAuthProvider.OnVerificationStateChangedCallbacks, IValueEventListener, Android.Gms.Tasks.IOnSuccessListener, IOnProgressListener
	{
		public delegate void StatusChangedEventHandler(object sender, Boolean isOnline);
		public delegate void DownloadProgressEventHandler(object sender, long bytesTransferred, long bytesTotal);
		/// <summary>
		/// isInput is true for contacts in this user's input list, whose status is read from
		/// UsersOutput, and false for output contacts, whose status is read from UsersInput.
		/// </summary>
		public delegate void FriendStatusChangedEventHandler(object sender, string number, Boolean isOnline, Boolean isInput);
		public delegate void UploadProgressEventHandler(object sender, long bytesTransferred);

		/// <summary>
		/// These values travel as the "type" field of the data payload built in SendMessage.
		/// </summary>
		public const string MessageTag = "Tag";
		public const string MessageCard = "Card";
		public const string MessageCollectionAsk = "CollectionAsk";
		public const string MessageCollectionAccept = "CollectionAccept";
		public const string MessageCollectionDeny = "CollectionDeny";
		public const string MessageCollectionSentDatabase = "CollectionSentDatabase";
		public const string MessageCollectionReceivedDatabase = "CollectionReceivedDatabase";

		private RestClient _rest;
		/// <summary>
		/// Last requested switch states, kept locally so OnDataChange can publish them again each
		/// time the connection comes back.
		/// </summary>
		private Boolean _inputSwitchedOn;
		private Boolean _outputSwitchedOn;
		/// <summary>
		/// Points at .info/connected, which the database client sets to true while it is connected
		/// to the server.
		/// </summary>
		private DatabaseReference _connected;
		private DatabaseReference _usersStatusInput;
		private DatabaseReference _usersStatusOutput;
		/// <summary>
		/// This user's own flag nodes, UsersInput/&lt;phone&gt; and UsersOutput/&lt;phone&gt;.
		/// </summary>
		private DatabaseReference _thisStatusInput;
		private DatabaseReference _thisStatusOutput;
		/// <summary>
		/// This user's contact lists on the server; each child key is a contact number and its
		/// value is the marker "*".
		/// </summary>
		private DatabaseReference _inputFriends;
		private DatabaseReference _outputFriends;
		/// <summary>
		/// Each watched reference's Key is the contact number, and matching is done on that key.
		/// Input contacts watch UsersOutput/&lt;number&gt; and output contacts watch
		/// UsersInput/&lt;number&gt;.
		/// </summary>
		private List<DatabaseReference> _inputFriendsStatus = new List<DatabaseReference>();
		private List<DatabaseReference> _outputFriendsStatus = new List<DatabaseReference>();
		/// <summary>
		/// Snapshot map from number to flag. It is null until a Check call's read arrives, and each
		/// Check call sets it back to null first.
		/// </summary>
		private Dictionary<string, Boolean> _registeredNumbersInput;
		private Dictionary<string, Boolean> _registeredNumbersOutput;
		private StorageReference _storage;
		private StorageReference _thisUserStorage;
		/// <summary>
		/// Held so that a later completion or failure can close the code-entry dialog.
		/// </summary>
		private AlertDialog _dialogCode;

		// Propriedades que verificam o usuário autenticado no app
		public Boolean IsUserAuthenticated { get { return FirebaseAuth.Instance.CurrentUser != null; } }
		/// <summary>
		/// Null while no user is signed in.
		/// </summary>
		public String UserPhoneNumber { get { return IsUserAuthenticated ? FirebaseAuth.Instance.CurrentUser.PhoneNumber : null; } }
		/// <summary>
		/// Null until the first registered-numbers snapshot has been stored.
		/// </summary>
		public IEnumerable<KeyValuePair<string, Boolean>> RegisteredNumbersInput { get { return _registeredNumbersInput?.AsEnumerable(); } }
		public IEnumerable<KeyValuePair<string, Boolean>> RegisteredNumbersOutput { get { return _registeredNumbersOutput?.AsEnumerable(); } }

		// Eventos utilizados em todo o aplicativo. Várias telas utilizam eles através da camada de apresentação
		public event EventHandler RegisteredNumbersInputUpdated;
		public event EventHandler RegisteredNumbersOutputUpdated;
		public event StatusChangedEventHandler StatusChanged;
		public event FriendStatusChangedEventHandler FriendStatusChanged;
		public event UploadProgressEventHandler UploadProgress;
		public event DownloadProgressEventHandler DownloadProgress;
		public event EventHandler UploadCompleted;
		public event EventHandler DownloadCompleted;
		public event EventHandler UploadFailure;
		public event EventHandler DownloadFailure;

		// Construtor do cliente com as informações do Firebase e autenticação do usuário
		public FirebaseClient(List<String> existingInputs, List<String> existingOutputs)
		{
			// Without the variable, the public FCM base is used; SendMessage posts to its "send"
			// resource.
			_rest = new RestClient(Java.Lang.JavaSystem.Getenv("FCM_URL") ?? "https://fcm.googleapis.com/fcm/"); // FCM_URL: the send endpoint to use instead			
			// Login succeeds only when a user is already signed in. Otherwise no references exist
			// and contacts are not pushed until VerifyPhoneNumber completes.
			if (this.Login())
			{
				this.SyncContacts(existingInputs, existingOutputs); // Sempre sincroniza contatos existentes no rádio para realizar validações com o Firebase
			}
		}

		// Verificação se o número de telefone do usuário foi validado pelo Firebase
		public async override void OnVerificationCompleted(PhoneAuthCredential credential)
		{
			// Both a thrown exception and a result without a user end in OnVerificationFailed. A
			// non-Firebase exception turns into null through the `as` cast and is shown with an
			// empty message.
			IAuthResult result;
			try
			{
				result = await FirebaseAuth.Instance.SignInWithCredentialAsync(credential);
			}
			catch (Exception ex)
			{
				this.OnVerificationFailed(ex as FirebaseException);
				return;
			}

			if (result.User != null)
			{
				// The dialog is open only when the code was typed manually; automatic verification
				// finds it null.
				if (_dialogCode != null)
				{
					_dialogCode.Cancel();
					_dialogCode = null;
				}
				// Now that a user exists, this builds the references and listeners that were
				// skipped at construction.
				this.Login();
				(CrossCurrentActivity.Current.Activity as FBase).ShowNotificationDialog(WPCStrings.General.AppTitle, WPCStrings.General.VerificationCompleted);
			}
			else
			{
				this.OnVerificationFailed(null);
			}
		}

		public override void OnVerificationFailed(FirebaseException exception)
		{
			if (_dialogCode != null)
			{
				_dialogCode.Cancel();
				_dialogCode = null;
			}
			// A null exception is shown with an empty message under the failure title.
			string message = exception != null ? exception.Message : string.Empty;
			(CrossCurrentActivity.Current.Activity as FBase).ShowNotificationDialog(WPCStrings.General.VerificationFailed, message);
		}

		/// <summary>
		/// Firebase could not verify automatically, so the user is asked for the SMS code in a
		/// dialog.
		/// </summary>
		public override void OnCodeSent(string verificationId, PhoneAuthProvider.ForceResendingToken forceResendingToken)
		{
			base.OnCodeSent(verificationId, forceResendingToken);
			AlertDialog.Builder builder = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
			builder.SetTitle(WPCStrings.General.AppTitle);
			builder.SetMessage(WPCStrings.General.InsertVerificationCode);
			var input = new EditText(CrossCurrentActivity.Current.Activity);
			builder.SetView(input);
			builder.SetPositiveButton(WPCStrings.General.OK, (s, e) =>
			{
				// Automatic verification may have signed the user in while the dialog was open, so
				// a second sign-in is skipped.
				if (FirebaseAuth.Instance.CurrentUser != null) { return; }
				// The typed code and the verification id form a credential, which then goes
				// through the same sign-in path as automatic verification.
				var credential = PhoneAuthProvider.GetCredential(verificationId, input.Text);
				this.OnVerificationCompleted(credential);
			});
			// Cancel only closes the dialog; no failure is reported and _dialogCode still refers
			// to the dismissed dialog.
			builder.SetNegativeButton(WPCStrings.General.Cancel, (s, e) =>
			{
				return;
			});
			// Show returns the dialog so that OnVerificationCompleted or OnVerificationFailed can
			// cancel it.
			_dialogCode = builder.Show();
		}

		// Efetua a leitura da base de dados em tempo real do Firebase para realizar as validações
		public void OnDataChange(DataSnapshot snapshot)
		{
			// Every registered listener lands here. Own references are compared first, then
			// watched contact statuses, then the contact lists, so a snapshot is handled by the
			// first branch whose reference matches.
			if (snapshot.Ref.Equals(_connected)) // Verifica se é a referência para verificar a última conexão
			{
				bool isOnline = (bool)snapshot.GetValue(Java.Lang.Boolean.Type);
				if (isOnline) // Seta o valor do status como desconectado caso ele desfaça a conexão com a internet
				{
					// The short-circuit tries Login only when the references are still missing.
					// OnDisconnect is re-armed on every reconnect so the server writes false when
					// this client drops.
					if (_thisStatusInput != null || this.Login())
					{
						_thisStatusInput.OnDisconnect().SetValue(false);
						// Publishes the locally kept flag again, so a switch changed while offline
						// reaches the server once the connection is back.
						_thisStatusInput.SetValue(_inputSwitchedOn);
						_thisStatusOutput.OnDisconnect().SetValue(false);
						_thisStatusOutput.SetValue(_outputSwitchedOn);
					}
				}
				if (StatusChanged != null)
				{
					StatusChanged(this, isOnline); // Notifica a alteração do status em todo o App
				}
			}
			else if (snapshot.Ref.Equals(_thisStatusInput)) // Verifica se é a referência do status do usuário para notificar os contatos quando ligado / desligado
			{
				// When input turns on, each input contact's status is read once again so the
				// current state is re-announced. When it turns off, every contact is reported
				// offline without reading.
				bool isTurnedOn = (bool)snapshot.GetValue(Java.Lang.Boolean.Type);
				if(isTurnedOn)
				{
					foreach (var friendStatus in _inputFriendsStatus)
					{
						friendStatus.AddListenerForSingleValueEvent(this);
					}
				}
				else
				{
					foreach (var friendStatus in _inputFriendsStatus)
					{
						this.NotifyChangeStatusFriend(friendStatus.Key, false, true);
					}
				}
			}
			else if (snapshot.Ref.Equals(_thisStatusOutput)) // Verifica se é a referência do status do usuário para notificar os contatos quando ligado / desligado
			{
				bool isTurnedOn = (bool)snapshot.GetValue(Java.Lang.Boolean.Type);
				if (isTurnedOn)
				{
					foreach (var friendStatus in _outputFriendsStatus)
					{
						friendStatus.AddListenerForSingleValueEvent(this);
					}
				}
				else
				{
					foreach (var friendStatus in _outputFriendsStatus)
					{
						this.NotifyChangeStatusFriend(friendStatus.Key, false, false);
					}
				}
			}
			else if (snapshot.Ref.Equals(_usersStatusInput)) // Efetua a atualização da lista de números registrados na solução para efetuar as devidas validações na transmissão, coleta e troca de cartões
			{
				// Replaces the whole map. Each child key is a number and each value is cast to
				// bool, so every child under UsersInput is expected to hold a boolean.
				_registeredNumbersInput = snapshot.Children.ToEnumerable().ToDictionary(x => x.Key, x => (bool)x.Value);
				RegisteredNumbersInputUpdated?.Invoke(this, new EventArgs());
			}
			else if (snapshot.Ref.Equals(_usersStatusOutput)) // Efetua a atualização da lista de números registrados na solução para efetuar as devidas validações na transmissão, coleta e troca de cartões
			{
				_registeredNumbersOutput = snapshot.Children.ToEnumerable().ToDictionary(x => x.Key, x => (bool)x.Value);
				RegisteredNumbersOutputUpdated?.Invoke(this, new EventArgs());
			}
			// Efetua as validações para conferir se o número passado à tela de cartões está ativo ou não na solução
			else if (_inputFriendsStatus.Any(x => snapshot.Ref.Equals(x.Ref)))
			{
				// Snapshot of UsersOutput/<number> for an input contact; its Key is the contact
				// number.
				var isOnline = (bool)snapshot.Value;
				var number = snapshot.Key;
				FriendListener listener = new FriendListener(this, number, isOnline, true);
				// The status is reported only if the contact lists this user in their Output list.
				// For example, if A has B as input and B's output flag changes, FriendListener
				// checks Friends/B/Output/A exists before notifying.
				FirebaseDatabase.Instance.GetReference("Friends/" + number + "/Output/" + this.UserPhoneNumber).AddListenerForSingleValueEvent(listener);
			}
			else if (_outputFriendsStatus.Any(x => snapshot.Ref.Equals(x.Ref)))
			{
				// Mirror of the input branch: an output contact is reported only if it lists this
				// user in its Input list.
				var isOnline = (bool)snapshot.Value;
				var number = snapshot.Key;
				FriendListener listener = new FriendListener(this, number, isOnline, false);
				FirebaseDatabase.Instance.GetReference("Friends/" + number + "/Input/" + this.UserPhoneNumber).AddListenerForSingleValueEvent(listener);
			}
			// Efetua as sincronizações da lista de contatos do rádio com o firebase, para notificar os contatos caso seja adicionado / removido alguma pessoa
			else if (snapshot.Ref.Equals(_inputFriends))
			{
				// Reconciles the server list with the tracked contacts. With server {X, Y} and
				// local {Y, Z}, X is removed and Z is written as "*".
				var itemsToRemove = snapshot.Children.ToEnumerable().Where(x => !_inputFriendsStatus.Any(y => y.Key.Equals(x.Key))).ToList();
				var itemsToAdd = _inputFriendsStatus.Where(x => !snapshot.Children.ToEnumerable().Any(y => y.Key.Equals(x.Key))).ToList();
				itemsToRemove.ForEach(x => x.Ref.RemoveValue());
				itemsToAdd.ForEach(x => _inputFriends.Child(x.Key).SetValue("*"));
			}
			else if (snapshot.Ref.Equals(_outputFriends))
			{
				// Same reconciliation for the output list.
				var itemsToRemove = snapshot.Children.ToEnumerable().Where(x => !_outputFriendsStatus.Any(y => y.Key.Equals(x.Key))).ToList();
				var itemsToAdd = _outputFriendsStatus.Where(x => !snapshot.Children.ToEnumerable().Any(y => y.Key.Equals(x.Key))).ToList();
				itemsToRemove.ForEach(x => x.Ref.RemoveValue());
				itemsToAdd.ForEach(x => _outputFriends.Child(x.Key).SetValue("*"));
			}
		}

		// Notifica o progresso do envio / download do arquivo
		public void OnCancelled(DatabaseError error) { }
		/// <summary>
		/// Upload progress carries only the bytes sent so far, while download progress also carries
		/// the total size. A handler missing at that moment means the update is dropped.
		/// </summary>
		public void OnProgress(Java.Lang.Object snapshot)
		{
			if (snapshot is Firebase.Storage.UploadTask.TaskSnapshot && UploadProgress != null)
			{
				UploadProgress(this, (snapshot as Firebase.Storage.UploadTask.TaskSnapshot).BytesTransferred);
			}
			else if (snapshot is Firebase.Storage.FileDownloadTask.TaskSnapshot && DownloadProgress != null)
			{
				DownloadProgress(this, (snapshot as Firebase.Storage.FileDownloadTask.TaskSnapshot).BytesTransferred, (snapshot as Firebase.Storage.FileDownloadTask.TaskSnapshot).TotalByteCount);
			}
		}

		// Verifica se o arquivo foi enviado / baixado com sucesso e notifica a atualização
		public void OnSuccess(Java.Lang.Object snapshot)
		{
			// Uploads and downloads share this listener, so the snapshot type decides which
			// completion event is raised.
			if (snapshot is Firebase.Storage.UploadTask.TaskSnapshot && UploadCompleted != null)
			{
				UploadCompleted(this, new EventArgs());
			}
			else if (snapshot is Firebase.Storage.FileDownloadTask.TaskSnapshot && DownloadCompleted != null)
			{
				DownloadCompleted(this, new EventArgs());
			}
		}

		// Remove o identificador de instância antigo do Firebase em segundo plano
		private void DeleteOldId()
		{
			// DeleteInstanceId is a blocking call, so it runs on a BackgroundWorker thread.
			var worker = new BackgroundWorker();
			worker.DoWork += (senderT, eT) =>
			{
				FirebaseInstanceId.Instance.DeleteInstanceId();
			};
			worker.RunWorkerAsync();
		}

		// Efetua a confirmação do número do usuário através do SMS, com o código informado pelo Firebase. Caso valide automaticamente pulará essa etapa
		public void VerifyPhoneNumber(string number)
		{
			// Times out after 60 seconds. Firebase then calls back into this instance through
			// OnVerificationCompleted, OnCodeSent or OnVerificationFailed.
			PhoneAuthProvider.Instance.VerifyPhoneNumber(number, 60, TimeUnit.Seconds, CrossCurrentActivity.Current.Activity, this);
		}

		// Verifica se o usuário está logado no firebase, caso esteja efetua as atualizações nas referências de cada recurso do firebase para o envio de informações
		public Boolean Login()
		{
			// When it returns false, every reference stays null, and the methods that check those
			// references return early.
			if (!this.IsUserAuthenticated) { return false; }

			_usersStatusInput = FirebaseDatabase.Instance.GetReference("UsersInput");
			_usersStatusOutput = FirebaseDatabase.Instance.GetReference("UsersOutput");

			// Own status nodes are keyed by the phone number exactly as Firebase returns it,
			// including the leading '+'.
			_thisStatusInput = _usersStatusInput.Child(UserPhoneNumber);
			_thisStatusInput.AddValueEventListener(this);

			_thisStatusOutput = _usersStatusOutput.Child(UserPhoneNumber);
			_thisStatusOutput.AddValueEventListener(this);

			// The contact lists are not watched continuously; SyncContacts reads them once.
			_inputFriends = FirebaseDatabase.Instance.GetReference("/Friends/" + UserPhoneNumber + "/Input/");
			_outputFriends = FirebaseDatabase.Instance.GetReference("/Friends/" + UserPhoneNumber + "/Output/");

			// Each connect or disconnect fires OnDataChange, which republishes the flags and
			// raises StatusChanged.
			_connected = FirebaseDatabase.Instance.GetReference(".info/connected");
			_connected.AddValueEventListener(this);

			_storage = FirebaseStorage.Instance.Reference;
			// Uploads go into a folder named after this user's number, and DownloadFile reads from
			// the sender's folder.
			_thisUserStorage = _storage.Child(UserPhoneNumber);

			return true;
		}

		// Sincroniza contatos do rádio com o firebase
		public void SyncContacts(List<string> existingInputs, List<string> existingOutputs)
		{
			// Requires a successful Login; before that the lists are null and nothing is synced.
			if (_inputFriends == null || _outputFriends == null) { return; }

			// Adds every current contact, then drops tracked numbers no longer present. With
			// tracked {A, B} and current {B, C}, C is added and A is deleted.
			foreach (var input in existingInputs)
			{
				this.AddInputContact(input);
			}
			var removedInput = _inputFriendsStatus.Where(x => !existingInputs.Any(y => x.Key.Equals(y))).Select(x => x.Key).ToList();
			foreach (var number in removedInput)
			{
				this.DelInputContact(number);
			}
			foreach (var output in existingOutputs)
			{
				this.AddOutputContact(output);
			}
			var removedOutput = _outputFriendsStatus.Where(x => !existingOutputs.Any(y => x.Key.Equals(y))).Select(x => x.Key).ToList();
			foreach (var number in removedOutput)
			{
				this.DelOutputContact(number);
			}
			// These one-shot reads reach the reconciliation branches in OnDataChange, which remove
			// server entries that are no longer tracked.
			_inputFriends.AddListenerForSingleValueEvent(this);
			_outputFriends.AddListenerForSingleValueEvent(this);
		}

		// Efetua a inscrição do usuário em um tópico, para receber as mensagens (utilizado para todos os tipos de mensagem)
		private void SubscribeUserTopic()
		{
			// The topic is the user's number without '+', matching how senders strip '+' before
			// addressing "/topics/<number>". It needs a signed-in user.
			FirebaseMessaging.Instance.SubscribeToTopic(FirebaseAuth.Instance.CurrentUser.PhoneNumber.Replace("+", string.Empty));
		}

		// Efetua a desincrição do tópico do usuário
		private void UnsubscribeUserTopic()
		{
			FirebaseMessaging.Instance.UnsubscribeFromTopic(FirebaseAuth.Instance.CurrentUser.PhoneNumber.Replace("+", string.Empty));
		}

		// Efetua o ligamento do status de transmissão e o subscreve do tópico
		public void SwitchInputOn(IList<String> devices)
		{
			// The flag is kept even before Login, so OnDataChange publishes it once the connection
			// is up.
			_inputSwitchedOn = true;
			if (_thisStatusInput != null)
			{
				_thisStatusInput.SetValue(_inputSwitchedOn);
				// Only the input switch subscribes to this user's topic, so incoming messages
				// arrive while input is on.
				this.SubscribeUserTopic();
			}
		}

		// Retira o ligamento do status de transmissão e retira o subscreve no tópico
		public void SwitchInputOff()
		{
			_inputSwitchedOn = false;
			if (_thisStatusInput != null)
			{
				_thisStatusInput.SetValue(_inputSwitchedOn);
				this.UnsubscribeUserTopic();
			}
		}

		// Efetua o ligamento do status de saída
		public void SwitchOutputOn(IList<String> devices)
		{
			// Unlike input, the output switch only publishes the flag and leaves the topic
			// subscription unchanged.
			_outputSwitchedOn = true;
			if (_thisStatusOutput != null)
			{
				_thisStatusOutput.SetValue(_outputSwitchedOn);
			}
		}

		// Retira o ligamento do status de saída
		public void SwitchOutputOff()
		{
			_outputSwitchedOn = false;
			if (_thisStatusOutput != null)
			{
				_thisStatusOutput.SetValue(_outputSwitchedOn);
			}
		}

		// Verificar a quantidade de números registrados na lista output / input, isso quer dizer que as pessoas estão recebendo e transmitindo o sinal de presença
		public void CheckRegisteredNumbersInput()
		{
			// Reset to null so RegisteredNumbersInput reads null until the fresh one-shot snapshot
			// arrives.
			_registeredNumbersInput = null;
			if (IsUserAuthenticated)
			{
				_usersStatusInput.AddListenerForSingleValueEvent(this);
			}
		}
		public void StopCheckingRegisteredNumbersInput()
		{
			if (IsUserAuthenticated)
			{
				_usersStatusInput.RemoveEventListener(this);
			}
		}
		/// <summary>
		/// Same as the input check, but for UsersOutput.
		/// </summary>
		public void CheckRegisteredNumbersOutput()
		{
			_registeredNumbersOutput = null;
			if (IsUserAuthenticated)
			{
				_usersStatusOutput.AddListenerForSingleValueEvent(this);
			}
		}
		public void StopCheckingRegisteredNumbersOutput()
		{
			if (IsUserAuthenticated)
			{
				_usersStatusOutput.RemoveEventListener(this);
			}
		}

		// Utilizado no efeito caso seja adicionado algum número para receber o sinal do status online
		public void AddInputContact(string number)
		{
			// "*" is written on every call, but a status listener is attached only once per
			// number.
			if (_inputFriends == null || _inputFriendsStatus == null) { return; }
			_inputFriends.Child(number).SetValue("*");
			if (!_inputFriendsStatus.Any(x => x.Key.Equals(number)))
			{
				// Input contacts are watched through their output flag.
				var statusReference = _usersStatusOutput.Child(number);
				_inputFriendsStatus.Add(statusReference);
				statusReference.AddValueEventListener(this);
			}
		}

		public void AddOutputContact(string number)
		{
			if (_outputFriends == null || _outputFriendsStatus == null) { return; }
			_outputFriends.Child(number).SetValue("*");
			if (!_outputFriendsStatus.Any(x => x.Key.Equals(number)))
			{
				// Output contacts are watched through their input flag.
				var statusReference = _usersStatusInput.Child(number);
				_outputFriendsStatus.Add(statusReference);
				statusReference.AddValueEventListener(this);
			}
		}

		// Caso proceda a remoção de algum contato, efetua a remoção do ouvinte para ela deixar de ouvir o sinal da pessoa online
		public void DelInputContact(string number)
		{
			// The server entry is removed even when the number was not tracked; a listener is
			// detached only when a tracked reference exists.
			if (_inputFriends == null || _inputFriendsStatus == null) { return; }
			_inputFriends.Child(number).RemoveValue();
			var userToRemove = _inputFriendsStatus.FirstOrDefault(x => x.Key.Equals(number));
			if (userToRemove != null)
			{
				userToRemove.RemoveEventListener(this);
				_inputFriendsStatus.Remove(userToRemove);
			}
		}
		public void DelOutputContact(string number)
		{
			if (_outputFriends == null || _outputFriendsStatus == null) { return; }
			_outputFriends.Child(number).RemoveValue();
			var userToRemove = _outputFriendsStatus.FirstOrDefault(x => x.Key.Equals(number));
			if (userToRemove != null)
			{
				userToRemove.RemoveEventListener(this);
				_outputFriendsStatus.Remove(userToRemove);
			}
		}

		// Notifica a alteração no status do usuário, esse evento é utilizado para todo o App
		public void NotifyChangeStatusFriend(String number, Boolean isOnline, Boolean isInput)
		{
			// The single point that raises FriendStatusChanged, used by OnDataChange and
			// FriendListener.
			this.FriendStatusChanged?.Invoke(this, number, isOnline, isInput);
		}

		// Efetua o envio do cartão com o nome selecionado na tela de cartões
		public void SendCard(string cardName, IList<String> devices)
		{
			// One message is sent per device, to the topic named after that device's number
			// without '+'; an empty list sends nothing.
			foreach (var device in devices)
			{
				var deviceName = device.Replace("+", string.Empty);
				this.SendMessage(FirebaseClient.MessageCard, this.UserPhoneNumber, cardName, deviceName);
			}
		}

		// Efetua o envio de uma tag (transmissão) para os dispositivos ativos
		public void SendTag(string tagCode, IList<String> devices)
		{
			foreach (var device in devices)
			{
				var deviceName = device.Replace("+", string.Empty);
				this.SendMessage(FirebaseClient.MessageTag, this.UserPhoneNumber, tagCode, deviceName);
			}
		}

		// Utilizado na tela de Coleta. Envia uma mensagem notificando os dispositivos online caso queiram participar da coleta
		public void SendCollectionAsk(string number)
		{
			// Subscribes to this user's own topic first, so replies addressed to it are delivered
			// even while input is off.
			this.SubscribeUserTopic();
			var messageNumber = number.Replace("+", string.Empty);
			this.SendMessage(FirebaseClient.MessageCollectionAsk, this.UserPhoneNumber, string.Empty, messageNumber);
		}

		// Utilizado na tela de Coleta. Efetua o envio de uma mensagem confirmando que pode participar da coleta
		public void SendCollectionAccept(string number, string existingFiles)
		{
			var messageNumber = number.Replace("+", string.Empty);
			this.SendMessage(FirebaseClient.MessageCollectionAccept, this.UserPhoneNumber, string.Empty, messageNumber);
		}

		// Utilizado na tela de Coleta. Efetua o envio de uma mensagem negando a coleta
		public void SendCollectionDeny(string number)
		{
			var messageNumber = number.Replace("+", string.Empty);
			this.SendMessage(FirebaseClient.MessageCollectionDeny, this.UserPhoneNumber, string.Empty, messageNumber);
		}

		// Utilizado na tela de Coleta. Efetua o envio do cliente para o referente de coleta que o banco de dados foi enviado com sucesso
		public void SendCollectionDatabase(string number, string database)
		{
			var messageNumber = number.Replace("+", string.Empty);
			// The database text is sent as Base64 of its UTF-8 bytes; for example, "ab" becomes
			// "YWI=".
			byte[] bytes = Encoding.UTF8.GetBytes(database);
			string message = Convert.ToBase64String(bytes);
			this.SendMessage(FirebaseClient.MessageCollectionSentDatabase, this.UserPhoneNumber, message, messageNumber);
		}

		// Utilizado na tela de Coleta. Envia uma mensagem para o que solicitou a transferência do banco de dados confirmando que recebeu o banco com sucesso
		public void SendCollectionReceivedDatabase(string number)
		{
			var messageNumber = number.Replace("+", string.Empty);
			this.SendMessage(FirebaseClient.MessageCollectionReceivedDatabase, this.UserPhoneNumber, string.Empty, messageNumber);
		}

		// Método principal que efetua o envio da mensagem com os parâmetros informados no formato Json para os dispositivos através do inscrição no tópico
		public Task<Object> SendMessage(String type, String sender, String content, String contact)
		{
			// Posts to the "send" resource of the base URL given to _rest.
			var request = new RestRequest("send", Method.POST);
			request.AddHeader("Content-Type", "application/json");
			request.AddHeader("Authorization", "key=YOUR_FCM_SERVER_KEY");
			request.AddHeader("Sender", "id=YOUR_FCM_SENDER_ID");

			request.RequestFormat = DataFormat.Json;
			// Serialises as {"data":{"type","sender","content"},"to":"/topics/<contact>"}.
			var messageContent = new { data = new { type = type, sender = sender, content = content }, to = "/topics/" + contact };
			request.AddJsonBody(messageContent);

			// Turns the RestSharp callback into a Task that completes with response.Data; the
			// status code is not examined here.
			var taskCompletionSource = new TaskCompletionSource<Object>();
			_rest.ExecuteAsync<Object>(request, (response) =>
			{
				taskCompletionSource.SetResult(response.Data);
			});
			return taskCompletionSource.Task;
		}

		// Efetua o envio dos arquivos para o Firebase (utilizado no processo de coleta)
		public void UploadFile(FileInfo fileInfo)
		{
			var fileReference = _thisUserStorage.Child(fileInfo.Name);
			var path = Android.Net.Uri.FromFile(new Java.IO.File(fileInfo.FullName));
			var uploadTask = fileReference.PutFile(path);
			uploadTask.AddOnSuccessListener(this);
			uploadTask.AddOnProgressListener(this);
			// true marks an upload, so a failure raises UploadFailure.
			uploadTask.AddOnFailureListener(new FailureListener(this, true));
		}

		// Efetua o download dos arquivos do Firebase (utilizado no processo de coleta)
		public void DownloadFile(string sender, string path, string fileName)
		{
			// Reads <sender>/<fileName> from Storage and writes it to <path>/<fileName> locally.
			var fileReference = _storage.Child(sender).Child(fileName);
			var file = new Java.IO.File(path + "/" + fileName);
			var downloadTask = fileReference.GetFile(file);
			downloadTask.AddOnSuccessListener(this);
			downloadTask.AddOnProgressListener(this);
			// false marks a download, so a failure raises DownloadFailure.
			downloadTask.AddOnFailureListener(new FailureListener(this, false));
		}

		// Classe que espera o retorno do status dos contatos na lista de inscrição. Caso seja válido, notifica a mudança no status para o usuário
		public class FriendListener : Java.Lang.Object, IValueEventListener
		{

			/// <summary>
			/// The status values seen in OnDataChange, held until the reverse-list check returns.
			/// </summary>
			private FirebaseClient _client;
			private string _number;
			private Boolean _isOnline;
			private Boolean _isInput;

			public FriendListener(FirebaseClient client, string number, bool isOnline, bool isInput)
			{
				_client = client;
				_number = number;
				_isOnline = isOnline;
				_isInput = isInput;
			}

			public void OnDataChange(DataSnapshot snapshot)
			{
				// A missing reverse entry means no event is raised for this status change.
				if (snapshot.Exists())
				{
					_client.NotifyChangeStatusFriend(_number, _isOnline, _isInput);
				}
			}

			/// <summary>
			/// A cancelled read reports nothing.
			/// </summary>
			public void OnCancelled(DatabaseError error) { }
		}

		// Classe utilizada para verificar a falha no envio ou download do arquivo e notificar a falha para o usuário
		public class FailureListener : Java.Lang.Object, Android.Gms.Tasks.IOnFailureListener
		{
			FirebaseClient _client;
			/// <summary>
			/// Chooses which failure event OnFailure raises.
			/// </summary>
			Boolean _upload;

			public FailureListener(FirebaseClient client, Boolean upload)
			{
				_client = client;
				_upload = upload;
			}

			public void OnFailure(Java.Lang.Exception ex)
			{
				if (_upload)
				{
					_client.NotifyUploadFailure();
				}
				else
				{
					_client.NotifyDownloadFailure();
				}
			}
		}

		/// <summary>
		/// Called by FailureListener; raises nothing when no handler is attached.
		/// </summary>
		public void NotifyUploadFailure() { this.UploadFailure?.Invoke(this, new EventArgs()); }
		public void NotifyDownloadFailure() { this.DownloadFailure?.Invoke(this, new EventArgs()); }
	}

}
