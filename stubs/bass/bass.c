/* Stand-in for the BASS audio library (proprietary, not served): keeps samples, music and channels as handles with their state, outputs no sound. Written from the callers in dalbeVia.Audio. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <iconv.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint64_t QWORD;

/* Error codes, as EBASSErrorCode numbers them. */
enum { E_OK = 0, E_MEM = 1, E_FILEOPEN = 2, E_HANDLE = 5, E_POSITION = 7, E_INIT = 8, E_ALREADY = 14, E_NOCHAN = 18,
	E_ILLTYPE = 19, E_ILLPARAM = 20, E_NO3D = 21, E_NOEAX = 22, E_DEVICE = 23, E_NOPLAY = 24, E_NOTAVAIL = 37, E_FILEFORM = 41 };
/* Channel states, as EChannelStatus numbers them. */
enum { ST_STOPPED = 0, ST_PLAYING = 1, ST_PAUSED = 3 };
/* Load flags (ESampleLoadFlags / EMusicLoadFlags). */
#define F_8BITS 1u
#define F_MONO 2u
#define F_LOOP 4u
#define F_3D 8u
#define F_FLOAT 0x100u
#define F_OVER_MASK 0x30000u
#define F_OVER_VOL 0x10000u
#define F_OVER_POS 0x20000u
#define F_OVER_DIST 0x30000u
#define F_UNICODE 0x80000000u

enum { K_SAMPLE, K_MUSIC, K_CHANNEL };

typedef struct { float X, Y, Z; } VEC;

/* A sample, a music (which is its own channel) or a channel of a sample. */
typedef struct Obj {
	DWORD Handle;
	int Kind;
	struct Obj *Owner; /* the sample of a channel */
	DWORD Flags, Max;
	DWORD Freq, Block; /* original rate, bytes per frame */
	QWORD Length; /* bytes */
	int State;
	QWORD Pos;
	double Anchor; /* time Pos was taken while playing */
	float AttrFreq, Vol, Pan;
	int Mode3D, IAngle, OAngle;
	float Min, MaxDist, OutVol;
	VEC Pos3, Orient3, Vel3;
	struct Obj *Next;
} Obj;

static __thread int Error;
static int Inited;
static DWORD DevFreq;
static float DevVolume = 1.0f, DistF = 1.0f, RollF = 1.0f, DoppF = 1.0f;
static VEC LisPos, LisVel, LisFront, LisTop;
static Obj *Objects;
static DWORD NextHandle = 1;

static int Fail(int InCode) { Error = InCode; return 0; }
static int Ok(void) { Error = E_OK; return 1; }

static double Now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static Obj *Find(DWORD InHandle, int InKind)
{
	for (Obj *o = Objects; o; o = o->Next)
		if (o->Handle == InHandle && (InKind < 0 || o->Kind == InKind))
			return o;
	return NULL;
}

/* A channel is a music or a sample's channel. */
static Obj *FindChannel(DWORD InHandle)
{
	Obj *o = Find(InHandle, -1);
	if (!o || o->Kind == K_SAMPLE) {
		Fail(E_HANDLE);
		return NULL;
	}
	return o;
}

/* Advances a playing channel by the time passed; it loops or stops at its end. */
static void Update(Obj *c)
{
	if (c->State != ST_PLAYING)
		return;
	QWORD frames = (QWORD)((Now() - c->Anchor) * c->AttrFreq);
	QWORD pos = c->Pos + frames * c->Block;
	c->Anchor += frames / c->AttrFreq;
	if (pos < c->Length)
		c->Pos = pos;
	else if (c->Flags & F_LOOP)
		c->Pos = pos % c->Length;
	else {
		c->Pos = 0;
		c->State = ST_STOPPED;
	}
}

static void ResetChannel(Obj *c)
{
	c->State = ST_STOPPED;
	c->Pos = 0;
	c->AttrFreq = (float)c->Freq;
	c->Vol = 1.0f;
	c->Pan = 0.0f;
	c->Mode3D = 0;
	c->IAngle = c->OAngle = 360;
	c->Min = 1.0f;
	c->MaxDist = 1e9f;
	c->OutVol = 1.0f;
	memset(&c->Pos3, 0, sizeof(VEC));
	memset(&c->Orient3, 0, sizeof(VEC));
	memset(&c->Vel3, 0, sizeof(VEC));
}

static Obj *NewObj(int InKind)
{
	Obj *o = calloc(1, sizeof(Obj));
	o->Kind = InKind;
	o->Handle = NextHandle++;
	o->Next = Objects;
	Objects = o;
	return o;
}

static void FreeObj(Obj *InObj)
{
	for (Obj **p = &Objects; *p; p = &(*p)->Next)
		if (*p == InObj) {
			*p = InObj->Next;
			free(InObj);
			return;
		}
}

static DWORD Le16(const unsigned char *p) { return p[0] | p[1] << 8; }
static DWORD Le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (DWORD)p[3] << 24; }

/*
 * Reads the format and data length of a RIFF/WAVE file; any other file (OGG, MP3, modules) can't be
 * decoded here, so its bytes stand for its data at InFreq, 16-bit (or as the flags say), stereo or mono.
 */
static int Parse(const unsigned char *d, QWORD n, DWORD InFlags, DWORD InFreq, Obj *o)
{
	DWORD chans = InFlags & F_MONO ? 1 : 2, bits = InFlags & F_FLOAT ? 32 : InFlags & F_8BITS ? 8 : 16, freq = InFreq;
	QWORD len = n;
	if (n >= 12 && !memcmp(d, "RIFF", 4) && !memcmp(d + 8, "WAVE", 4)) {
		int fmt = 0, data = 0;
		for (QWORD p = 12; p + 8 <= n; p += 8 + (QWORD)Le32(d + p + 4) + (Le32(d + p + 4) & 1)) {
			QWORD size = Le32(d + p + 4);
			if (!memcmp(d + p, "fmt ", 4) && size >= 16 && p + 24 <= n) {
				chans = Le16(d + p + 10);
				freq = Le32(d + p + 12);
				bits = Le16(d + p + 22);
				fmt = 1;
			} else if (!memcmp(d + p, "data", 4)) {
				len = size < n - p - 8 ? size : n - p - 8;
				data = 1;
			}
		}
		if (!fmt || !data || !chans || !freq || (bits != 8 && bits != 16 && bits != 24 && bits != 32))
			return Fail(E_FILEFORM);
	}
	o->Freq = freq;
	o->Block = chans * bits / 8;
	o->Length = len / o->Block * o->Block;
	if (!o->Length)
		return Fail(E_FILEFORM);
	return 1;
}

/* A name given with F_UNICODE is UTF-16, which becomes UTF-8 for fopen; others are already UTF-8. */
static const char *FileName(const void *InFile, DWORD InFlags, char *OutName, size_t InSize)
{
	if (!InFile || !(InFlags & F_UNICODE))
		return InFile;
	size_t in = 0, out = InSize - 1;
	while (((const uint16_t *)InFile)[in / 2])
		in += 2;
	char *src = (char *)InFile, *dst = OutName;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	size_t r = iconv(cd, &src, &in, &dst, &out);
	iconv_close(cd);
	if (r == (size_t)-1)
		return NULL;
	*dst = 0;
	return OutName;
}

/* Loads a file (by name) or memory block into the format of o; the bytes are not kept. */
static int Load(BOOL InMem, const void *InFile, QWORD InOffset, DWORD InLength, DWORD InFlags, DWORD InFreq, Obj *o)
{
	if (InMem)
		return InFile && InLength ? Parse((const unsigned char *)InFile + InOffset, InLength, InFlags, InFreq, o) : Fail(E_ILLPARAM);
	char name[4096];
	const char *path = FileName(InFile, InFlags, name, sizeof name);
	FILE *f = path ? fopen(path, "rb") : NULL;
	if (!f)
		return Fail(E_FILEOPEN);
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	QWORD n = size > 0 && (QWORD)size > InOffset ? (QWORD)size - InOffset : 0;
	if (InLength && InLength < n)
		n = InLength;
	unsigned char *d = malloc(n ? n : 1);
	if (!d) {
		fclose(f);
		return Fail(E_MEM);
	}
	fseek(f, (long)InOffset, SEEK_SET);
	n = fread(d, 1, n, f);
	fclose(f);
	int r = Parse(d, n, InFlags, InFreq, o);
	free(d);
	return r;
}

int BASS_ErrorGetCode(void) { return Error; }

DWORD BASS_GetVersion(void) { return 0x02040000; }

BOOL BASS_Init(int InDevice, DWORD InFreq, DWORD InFlags, void *InWindow, void *InId)
{
	if (InDevice < -1 || InDevice > 1)
		return Fail(E_DEVICE);
	if (Inited)
		return Fail(E_ALREADY);
	Inited = 1;
	DevFreq = InFreq ? InFreq : 44100;
	return Ok();
}

BOOL BASS_Free(void)
{
	if (!Inited)
		return Fail(E_INIT);
	while (Objects)
		FreeObj(Objects);
	Inited = 0;
	return Ok();
}

BOOL BASS_SetVolume(float InVolume)
{
	if (!Inited)
		return Fail(E_INIT);
	if (InVolume < 0.0f || InVolume > 1.0f)
		return Fail(E_ILLPARAM);
	DevVolume = InVolume;
	return Ok();
}

void BASS_Apply3D(void) { }

BOOL BASS_SetEAXParameters(int InEnv, float InVolume, float InDecay, float InDamp)
{
	return Fail(Inited ? E_NOEAX : E_INIT);
}

/* A negative factor leaves the current one. */
BOOL BASS_Set3DFactors(float InDist, float InRoll, float InDopp)
{
	if (!Inited)
		return Fail(E_INIT);
	if (InDist >= 0.0f) DistF = InDist;
	if (InRoll >= 0.0f) RollF = InRoll;
	if (InDopp >= 0.0f) DoppF = InDopp;
	return Ok();
}

/* A NULL vector leaves the current one. */
BOOL BASS_Set3DPosition(const VEC *InPos, const VEC *InVel, const VEC *InFront, const VEC *InTop)
{
	if (!Inited)
		return Fail(E_INIT);
	if (InPos) LisPos = *InPos;
	if (InVel) LisVel = *InVel;
	if (InFront) LisFront = *InFront;
	if (InTop) LisTop = *InTop;
	return Ok();
}

DWORD BASS_ChannelIsActive(DWORD InHandle)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return ST_STOPPED;
	Update(c);
	Ok();
	return c->State;
}

double BASS_ChannelBytes2Seconds(DWORD InHandle, QWORD InPos)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return -1.0;
	Ok();
	return (double)(InPos / c->Block) / c->Freq;
}

QWORD BASS_ChannelSeconds2Bytes(DWORD InHandle, double InPos)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return (QWORD)-1;
	Ok();
	return (QWORD)(InPos * c->Freq) * c->Block;
}

QWORD BASS_ChannelGetLength(DWORD InHandle, DWORD InMode)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return (QWORD)-1;
	if (InMode != 0)
		return Fail(E_NOTAVAIL), (QWORD)-1;
	Ok();
	return c->Length;
}

QWORD BASS_ChannelGetPosition(DWORD InHandle, DWORD InMode)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return (QWORD)-1;
	if (InMode != 0)
		return Fail(E_NOTAVAIL), (QWORD)-1;
	Update(c);
	Ok();
	return c->Pos;
}

BOOL BASS_ChannelSetPosition(DWORD InHandle, QWORD InPos, DWORD InMode)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	if (InMode != 0)
		return Fail(E_NOTAVAIL);
	if (InPos >= c->Length)
		return Fail(E_POSITION);
	Update(c);
	c->Pos = InPos / c->Block * c->Block;
	return Ok();
}

/* Attributes kept: Freq (1, 0 = original rate), Vol (2), Pan (3). */
BOOL BASS_ChannelGetAttribute(DWORD InHandle, DWORD InAttrib, float *OutValue)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	switch (InAttrib) {
	case 1: *OutValue = c->AttrFreq; break;
	case 2: *OutValue = c->Vol; break;
	case 3: *OutValue = c->Pan; break;
	default: return Fail(E_ILLTYPE);
	}
	return Ok();
}

BOOL BASS_ChannelSetAttribute(DWORD InHandle, DWORD InAttrib, float InValue)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	Update(c);
	switch (InAttrib) {
	case 1: c->AttrFreq = InValue > 0.0f ? InValue : (float)c->Freq; break;
	case 2: c->Vol = InValue; break;
	case 3: c->Pan = InValue < -1.0f ? -1.0f : InValue > 1.0f ? 1.0f : InValue; break;
	default: return Fail(E_ILLTYPE);
	}
	return Ok();
}

/* Only channels loaded with the 3D flag have 3D settings; a negative value (-1 mode) leaves the current one. */
BOOL BASS_ChannelSet3DAttributes(DWORD InHandle, int InMode, float InMin, float InMax, int InIAngle, int InOAngle, float InOutVol)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	if (!(c->Flags & F_3D))
		return Fail(E_NO3D);
	if (InMode >= 0) c->Mode3D = InMode;
	if (InMin >= 0.0f) c->Min = InMin;
	if (InMax >= 0.0f) c->MaxDist = InMax;
	if (InIAngle >= 0) c->IAngle = InIAngle;
	if (InOAngle >= 0) c->OAngle = InOAngle;
	if (InOutVol >= 0.0f) c->OutVol = InOutVol;
	return Ok();
}

BOOL BASS_ChannelSet3DPosition(DWORD InHandle, const VEC *InPos, const VEC *InOrient, const VEC *InVel)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	if (!(c->Flags & F_3D))
		return Fail(E_NO3D);
	if (InPos) c->Pos3 = *InPos;
	if (InOrient) c->Orient3 = *InOrient;
	if (InVel) c->Vel3 = *InVel;
	return Ok();
}

BOOL BASS_ChannelPlay(DWORD InHandle, BOOL InRestart)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	Update(c);
	if (InRestart)
		c->Pos = 0;
	c->State = ST_PLAYING;
	c->Anchor = Now();
	return Ok();
}

BOOL BASS_ChannelPause(DWORD InHandle)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	Update(c);
	if (c->State != ST_PLAYING)
		return Fail(E_NOPLAY);
	c->State = ST_PAUSED;
	return Ok();
}

BOOL BASS_ChannelStop(DWORD InHandle)
{
	Obj *c = FindChannel(InHandle);
	if (!c)
		return 0;
	Update(c);
	c->State = ST_STOPPED;
	return Ok();
}

static float Dist2(VEC a, VEC b) { return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z); }

/*
 * Makes a new channel while the sample has fewer than its maximum; otherwise (unless InOnlyNew) a
 * stopped channel is recycled, or a playing one overridden as the sample's override flags say. A
 * recycled channel gets a new handle.
 */
DWORD BASS_SampleGetChannel(DWORD InSample, BOOL InOnlyNew)
{
	Obj *s = Find(InSample, K_SAMPLE), *pick = NULL;
	if (!s)
		return Fail(E_HANDLE);
	DWORD count = 0;
	for (Obj *o = Objects; o; o = o->Next)
		if (o->Owner == s)
			count++;
	if (count < s->Max) {
		pick = NewObj(K_CHANNEL);
		pick->Owner = s;
		pick->Flags = s->Flags;
		pick->Freq = s->Freq;
		pick->Block = s->Block;
		pick->Length = s->Length;
	} else if (!InOnlyNew) {
		DWORD over = s->Flags & F_OVER_MASK;
		for (Obj *o = Objects; o; o = o->Next) {
			if (o->Owner != s)
				continue;
			Update(o);
			if (o->State == ST_STOPPED) {
				pick = o;
				break;
			}
			if (!over)
				continue;
			if (!pick || (over == F_OVER_VOL && o->Vol < pick->Vol) || (over == F_OVER_POS && o->Pos > pick->Pos)
				|| (over == F_OVER_DIST && Dist2(o->Pos3, LisPos) > Dist2(pick->Pos3, LisPos)))
				pick = o;
		}
		if (pick)
			pick->Handle = NextHandle++;
	}
	if (!pick)
		return Fail(E_NOCHAN);
	ResetChannel(pick);
	Ok();
	return pick->Handle;
}

/* Fills InChannels (if given) with the sample's channels and returns their count, -1 on error. */
DWORD BASS_SampleGetChannels(DWORD InSample, DWORD *InChannels)
{
	Obj *s = Find(InSample, K_SAMPLE);
	if (!s)
		return Fail(E_HANDLE), (DWORD)-1;
	DWORD count = 0;
	for (Obj *o = Objects; o; o = o->Next)
		if (o->Owner == s) {
			if (InChannels)
				InChannels[count] = o->Handle;
			count++;
		}
	Ok();
	return count;
}

DWORD BASS_SampleLoad(BOOL InMem, const void *InFile, QWORD InOffset, DWORD InLength, DWORD InMax, DWORD InFlags)
{
	if (!Inited)
		return Fail(E_INIT);
	if (InMax < 1 || InMax > 65535)
		return Fail(E_ILLPARAM);
	Obj tmp = { 0 };
	if (!Load(InMem, InFile, InOffset, InLength, InFlags, 44100, &tmp))
		return 0;
	Obj *s = NewObj(K_SAMPLE);
	s->Freq = tmp.Freq;
	s->Block = tmp.Block;
	s->Length = tmp.Length;
	s->Flags = InFlags;
	s->Max = InMax;
	Ok();
	return s->Handle;
}

BOOL BASS_SampleFree(DWORD InHandle)
{
	Obj *s = Find(InHandle, K_SAMPLE);
	if (!s)
		return Fail(E_HANDLE);
	for (Obj *o = Objects, *next; o; o = next) {
		next = o->Next;
		if (o->Owner == s)
			FreeObj(o);
	}
	FreeObj(s);
	return Ok();
}

/* InFreq 0 plays at the device's rate. */
DWORD BASS_MusicLoad(BOOL InMem, const void *InFile, QWORD InOffset, DWORD InLength, DWORD InFlags, DWORD InFreq)
{
	if (!Inited)
		return Fail(E_INIT);
	Obj tmp = { 0 };
	if (!Load(InMem, InFile, InOffset, InLength, InFlags, InFreq ? InFreq : DevFreq, &tmp))
		return 0;
	Obj *m = NewObj(K_MUSIC);
	m->Freq = tmp.Freq;
	m->Block = tmp.Block;
	m->Length = tmp.Length;
	m->Flags = InFlags;
	ResetChannel(m);
	Ok();
	return m->Handle;
}

BOOL BASS_MusicFree(DWORD InHandle)
{
	Obj *m = Find(InHandle, K_MUSIC);
	if (!m)
		return Fail(E_HANDLE);
	FreeObj(m);
	return Ok();
}
