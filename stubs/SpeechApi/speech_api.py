#!/usr/bin/env python3
"""Stand-in for the speech service, on loopback: it issues an access token for the key it was
started with, refuses a synthesize request without a token it issued, and answers a synthesize
request with the audio of the request's text in the requested output format, rendered by
Debian's espeak-ng.

    speech_api.py PORT KEY
"""
import array, http.server, secrets, subprocess, sys, wave, io
import xml.etree.ElementTree as ET

XML_LANG = "{http://www.w3.org/XML/1998/namespace}lang"
GENDER = "{http://www.w3.org/XML/1998/namespace}gender"
FORMATS = {  # name: (rate, mu-law, RIFF header)
    "riff-16khz-16bit-mono-pcm": (16000, False, True),
    "raw-16khz-16bit-mono-pcm": (16000, False, False),
    "riff-8khz-8bit-mono-mulaw": (8000, True, True),
    "raw-8khz-8bit-mono-mulaw": (8000, True, False),
}
tokens = set()


def speak(text, lang, gender):
    """espeak-ng's 16-bit mono WAV of the text: (rate, samples)."""
    voice = lang.split("-")[0].lower() + ("+f3" if gender.lower() == "female" else "")
    out = subprocess.run(["espeak-ng", "-v", voice, "--stdout", text], check=True, capture_output=True).stdout
    with wave.open(io.BytesIO(out)) as w:
        return w.getframerate(), array.array("h", w.readframes(w.getnframes()))


def resample(samples, source, target):
    count = len(samples) * target // source
    return array.array("h", (samples[min(i * source // target, len(samples) - 1)] for i in range(count)))


def mulaw(sample):
    sign = 0x80 if sample < 0 else 0
    magnitude = min(abs(sample), 32635) + 132
    exponent = max(0, magnitude.bit_length() - 8)
    return ~(sign | (exponent << 4) | ((magnitude >> (exponent + 3)) & 0x0F)) & 0xFF


def render(samples, rate, is_mulaw, riff):
    data = bytes(mulaw(s) for s in samples) if is_mulaw else samples.tobytes()
    if not riff:
        return data
    width, tag = (1, 7) if is_mulaw else (2, 1)
    fmt = tag.to_bytes(2, "little") + (1).to_bytes(2, "little") + rate.to_bytes(4, "little") + \
        (rate * width).to_bytes(4, "little") + width.to_bytes(2, "little") + (width * 8).to_bytes(2, "little")
    body = b"WAVE" + b"fmt " + len(fmt).to_bytes(4, "little") + fmt + b"data" + len(data).to_bytes(4, "little") + data
    return b"RIFF" + len(body).to_bytes(4, "little") + body


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, status, body=b"", content_type="text/plain"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path.endswith("/issueToken"):
            if self.headers.get("Ocp-Apim-Subscription-Key") != KEY:
                return self.answer(401, b"invalid subscription key")
            token = secrets.token_hex(16)
            tokens.add(token)
            return self.answer(200, token.encode())
        if self.path.endswith("/synthesize"):
            authorization = self.headers.get("Authorization", "")
            if not authorization.startswith("Bearer ") or authorization[7:] not in tokens:
                return self.answer(401, b"invalid token")
            output = FORMATS.get(self.headers.get("X-Microsoft-OutputFormat", ""))
            if output is None:
                return self.answer(400, b"unknown output format")
            voice = ET.fromstring(body).find("voice")
            rate, samples = speak("".join(voice.itertext()), voice.get(XML_LANG, "en-US"), voice.get(GENDER, ""))
            audio = render(resample(samples, rate, output[0]), *output)
            return self.answer(200, audio, "audio/x-wav" if output[2] else "audio/basic")
        self.answer(404)


if __name__ == "__main__":
    PORT, KEY = int(sys.argv[1]), sys.argv[2]
    http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
